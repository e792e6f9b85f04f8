/*
 * Pairs a loaded license file with the filename it came from, and reads binding values from that
 * file with a caller-supplied fallback.
 */
using dorlaVik;

namespace ApplicationLogic.Licensing
{
  public class LicenseContainer
  {
    private string _Filename = "";
    private LicenseFile _LicenseFile;

    /// <summary>
    /// Returns the Value of the named binding, or DefaultValue when the binding does not exist or
    /// the file returns null for it.
    /// </summary>
    public object GetBinding(string psName, object DefaultValue)
    {
      object oBindingValue = DefaultValue;

      if (_LicenseFile.LicenseBindingExists(psName))
      {
        oBindingValue = _LicenseFile.GetLicenseBinding(psName);

        if (oBindingValue != null)
        {
          oBindingValue = (oBindingValue as LicenseBinding).Value;
        }
        else
        {
          oBindingValue = DefaultValue;
        }
      }
      else
      {
        oBindingValue = DefaultValue;
      }

      return oBindingValue;
    }

    public LicenseContainer(string psFilename, LicenseFile poLicenseFile)
    {
      _Filename = psFilename;
      _LicenseFile = poLicenseFile;
    }

    public string Filename
    {
      get { return _Filename; }
    }

    public LicenseFile LicenseFile
    {
      get { return _LicenseFile; }
    }
  }

}
