using ApplicationLogic.Attributes;
using System.ComponentModel;

namespace ApplicationLogic;

/// <summary>
/// Just a class to wrap regular string properties for property grid presentation. Possibly unnecessarily complex for very straightforward
/// app information of the object base app where string properties exist but has to be accessed via a property wrapper class...
/// </summary>
public class InfoPropertyWrapper
{
    private string _userName;
    private string _userRole;
    private string _customerName;
    private string _appNameVersion;

    [Category("User")]
    public string UserName
    {
        get { return _userName; }
    }

    [Category("User")]
    public string UserRole
    {
        get { return _userRole; }
    }

    [Category("Customer")]
    public string CustomerName
    {
        get { return _customerName; }
    }

    [Category("App")]
    public string AppNameVersion
    {
        get { return _appNameVersion; }
    }

    /// <summary>
    /// Values are fixed at construction. Later changes to the source are not reflected.
    /// </summary>
    public InfoPropertyWrapper(string userName, string userRole, string customerName, string appNameVer)
    {
        _userName = userName;
        _userRole = userRole;
        _customerName = customerName;
        _appNameVersion = appNameVer;
    }
}
