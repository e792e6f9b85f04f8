/*
 * Named license values of five kinds (boolean, date, integer, string and decimal), kept in a form
 * that XML serialization can round-trip. Each subclass keeps one typed field, and the base-typed
 * Value property converts anything assigned to it by VB conversion rules. TypedValue edits the
 * same field directly and is left out of XML. TypeAsString gives a short type label, and _Type
 * gives the full runtime class name.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace dorlaVik;


[Serializable]
[XmlInclude(typeof(LicenseKeyBoolean))]
[XmlInclude(typeof(LicenseKeyDateTime))]
[XmlInclude(typeof(LicenseKeyInteger))]
[XmlInclude(typeof(LicenseKeyString))]
[XmlInclude(typeof(LicenseKeyDecimal))]
public abstract class LicenseKey
{
	private string msKey;

	public abstract object Value { get; set; }
	public abstract string TypeAsString();

	protected LicenseKey()
	{
	}

	public string _Type
	{
		get { return GetType().ToString(); }
	}

	public string Name
	{
		get { return msKey; }
		set { msKey = value; }
	}
}

[Serializable]
public class LicenseKeyInteger : LicenseKey
{
	private int miValue;

	[Browsable(false)]
	public override object Value
	{
		get { return miValue; }
		// For example, the string "7" is stored as 7; text that is not a number throws during
		// conversion.
		set { miValue = Conversions.ToInteger(value); }
	}

	[XmlIgnore] [DisplayName("Wert")]
	public int TypedValue
	{
		get { return miValue; }
		set { miValue = value; }
	}

	protected LicenseKeyInteger()
	{
		miValue = 0;
	}

	public LicenseKeyInteger(string psName, int psVal)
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
public class LicenseKeyBoolean : LicenseKey
{
	private bool mbValue;

	[Browsable(false)]
	public override object Value
	{
		get { return mbValue; }
		// VB rules apply: the string "True" or any nonzero number gives true, and zero gives
		// false.
		set { mbValue = Conversions.ToBoolean(value); }
	}

	[XmlIgnore] [DisplayName("Wert")]
	public bool TypedValue
	{
		get { return mbValue; }
		set { mbValue = value; }
	}

	protected LicenseKeyBoolean()
	{
		mbValue = false;
	}

	public LicenseKeyBoolean(string psName, bool psVal)
	{
		mbValue = false;
		mbValue = psVal;
		Name = psName;
	}

	public override string TypeAsString()
	{
		return "Boolean";
	}
}

[Serializable]
public class LicenseKeyString : LicenseKey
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

	protected LicenseKeyString()
	{
	}

	public LicenseKeyString(string psName, string psVal)
	{
		msValue = psVal;
		Name = psName;
	}

	public override string TypeAsString()
	{
		return "String";
	}
}

[Serializable]
public class LicenseKeyDateTime : LicenseKey
{
	private DateTime mdtValue;

	[Browsable(false)]
	public override object Value
	{
		get { return mdtValue; }
		// String input is parsed by the VB date conversion, using the current culture's formats.
		set { mdtValue = Conversions.ToDate(value); }
	}

	[XmlIgnore]
	[DisplayName("Wert")]
	public DateTime TypedValue
	{
		get { return mdtValue; }
		set { mdtValue = value; }
	}

	/// <summary>
	/// Leaves mdtValue at DateTime's default, DateTime.MinValue, until a value is set.
	/// </summary>
	protected LicenseKeyDateTime()
	{
	}

	public LicenseKeyDateTime(string psName, DateTime psVal)
	{
		mdtValue = psVal;
		Name = psName;
	}

	public override string TypeAsString()
	{
		return "DateTime";
	}
}

[Serializable]
public class LicenseKeyDecimal : LicenseKey
{
	private decimal mdValue;

	[Browsable(false)]
	public override object Value
	{
		get { return mdValue; }
		// Accepts numeric or string input; for example, "2.5" becomes 2.5 when the current culture
		// uses a dot as its decimal separator.
		set { mdValue = Conversions.ToDecimal(value); }
	}

	[XmlIgnore]
	[DisplayName("Wert")]
	public decimal TypedValue
	{
		get { return mdValue; }
		set { mdValue = value; }
	}

	protected LicenseKeyDecimal()
	{
	}

	public LicenseKeyDecimal(string psName, decimal psVal)
	{
		mdValue = psVal;
		Name = psName;
	}

	public override string TypeAsString()
	{
		return "Decimal";
	}
}
