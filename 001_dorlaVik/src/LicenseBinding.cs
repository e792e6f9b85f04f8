/*
 * Named, typed values that can be stored as XML. The abstract base holds the name and an untyped
 * Value, and each subclass keeps one field of its own type behind both Value and a typed
 * TypedValue.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace dorlaVik;

[Serializable]
[XmlInclude(typeof(LicenseBindingString))]
[XmlInclude(typeof(LicenseBindingInteger))]
public abstract class LicenseBinding
{
	private string msKey;

	public abstract object Value { get; set; }
	public abstract string TypeAsString();

	protected LicenseBinding()
	{
	}

	public string _Type
	{
		// Full runtime type name, e.g. "dorlaVik.LicenseBindingInteger".
		get { return GetType().ToString(); }
	}

	public string Name
	{
		get { return msKey; }
		set { msKey = value; }
	}
}

[Serializable]
public class LicenseBindingInteger : LicenseBinding
{
	private int miValue;

	[Browsable(false)]
	public override object Value
	{
		get { return miValue; }
		// The VB conversion lets untyped input such as the string "42" be stored as 42; input it
		// cannot convert throws.
		set { miValue = Conversions.ToInteger(value); }
	}

	/// <summary>
	/// Only Value is written to XML; TypedValue is the same field, shown for editing under the
	/// label Wert.
	/// </summary>
	[XmlIgnore]
	[DisplayName("Wert")]
	public int TypedValue
	{
		get { return miValue; }
		set { miValue = value; }
	}

	protected LicenseBindingInteger()
	{
		miValue = 0;
	}

	public LicenseBindingInteger(string psName, int psVal)
	{
		miValue = 0;
		miValue = psVal;
		Name = psName;
	}

	public override string TypeAsString()
	{
		return "Integer";
	}
}

[Serializable]
public class LicenseBindingString : LicenseBinding
{
	private string msValue;

	[Browsable(false)]
	public override object Value
	{
		get { return msValue; }
		set { msValue = Conversions.ToString(value); }
	}

	[XmlIgnore]
	[DisplayName("Wert")]
	public string TypedValue
	{
		get { return msValue; }
		set { msValue = value; }
	}

	protected LicenseBindingString()
	{
	}

	public LicenseBindingString(string psName, string psVal)
	{
		msValue = psVal;
		Name = psName;
	}

	public override string TypeAsString()
	{
		return "String";
	}
}
