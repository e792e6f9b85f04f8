/*
 * Holds an owner's name, company, address, email and country as plain public strings, all empty by
 * default.
 */
using System;

namespace dorlaVik;

[Serializable]
public class OwnerKeyInfo
{
	public string Firstname;

	public string Lastname;

	public string Company;

	public string Adress;

	public string Email;

	public string Country;

	public OwnerKeyInfo()
	{
		Firstname = "";
		Lastname = "";
		Company = "";
		Adress = "";
		Email = "";
		Country = "";
	}

	/// <summary>
	/// Fields are first cleared to empty and then overwritten, so a null argument leaves that field
	/// null.
	/// </summary>
	public OwnerKeyInfo(string psFirstname, string psLastname, string psCompany, string psAdress, string psEmail, string psCountry)
	{
		Firstname = "";
		Lastname = "";
		Company = "";
		Adress = "";
		Email = "";
		Country = "";
		Firstname = psFirstname;
		Lastname = psLastname;
		Company = psCompany;
		Adress = psAdress;
		Email = psEmail;
		Country = psCountry;
	}
}
