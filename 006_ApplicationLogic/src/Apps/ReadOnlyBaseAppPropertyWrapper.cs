/*
 * Copies an app's descriptive data into plain read-only strings for display, grouped by Category
 * attributes into General, Version, Template and License sections. All values are taken once in
 * the constructor, so later changes to the app do not show until a new wrapper is built. A null
 * app leaves every property as an empty string, since each field starts empty and the constructor
 * returns early.
 */
using ApplicationLogic.Attributes;
using OAAppFrame.Attributes;
using System.ComponentModel;

namespace ApplicationLogic.Apps;

public class ReadOnlyBaseAppPropertyWrapper
{
    private string _name = string.Empty;
    private string _desc = string.Empty;
    private string _OSInfo = string.Empty;

    private string _globalID = string.Empty;
    private string _version = string.Empty;
    private string _versionDesc = string.Empty;
    private string _minOAxVersion = string.Empty;

    private string _group = string.Empty;
    private string _keywords = string.Empty;

    private string _lic = string.Empty;

    private string _locLangIDs = string.Empty;

    private string _appCulture = string.Empty;

    private string _signature = string.Empty;

    [Category("General")]
    [LocalizedDisplayName("T_CurrDisplayName")]
    [Localizable(true)]
    public string Name { get => _name; }

    [Category("General")]
    [LocalizedDisplayName("T_Description")]
    [Localizable(true)]
    public string Description { get => _desc; }

    [Category("General")]
    [LocalizedDisplayName("T_OSCompatibility")]
    [Localizable(true)]
    public string OS_Compatibility { get => _OSInfo; }
    
    [Category("General")]
    [LocalizedDisplayName("T_AppRuntimeCultureInfoName")]
    [Localizable(true)]
    public string AppRuntimeCultureInfoName { get => _appCulture; }

    [Category("General")]
    [LocalizedDisplayName("T_ID")]
    [IncludeInSignature]
    public string GlobalID { get => _globalID; }

    [Category("Version")]
    [LocalizedDisplayName("T_SettingsVersion")]
    public string Version { get => _version; }

    [Category("Version")]
    [LocalizedDisplayName("T_SettingsVersionDescription")]
    public string VersionDescription { get => _versionDesc; }

    [Category("Version")]
    [LocalizedDisplayName("T_SettingsMinRequiredApplicationVersion")]
    public string MinOAxVersion { get => _minOAxVersion; }

    [Category("Template")]
    [LocalizedDisplayName("T_Groups")]
    [Localizable(true)]
    public string Group { get => _group; }

    [Category("Template")]
    [LocalizedDisplayName("T_Keywords")]
    [Localizable(true)]
    public string KeywordsMultiLine { get => _keywords; }

    // Special handling (extra property instead of validation)
    // Note: The license binding is just the additional binding property. The license will only come with the first location/saving.
    [Category("License")]
    [LocalizedDisplayName("T_LicenseBinding")]
    [Localizable(false)]
    [IncludeInSignature]
    public string License { get => _lic; }

    [Category("Template")]
    [LocalizedDisplayName("T_LocalizationLanguageIDs")]
    [Localizable(true)]
    public string LocalizationLanguageIDs { get => _locLangIDs; }

    [Category("License")]
    [LocalizedDisplayName("T_Signature")]
    [Localizable(false)]
    public string SignatureDisplay { get => _signature; }
 
    public ReadOnlyBaseAppPropertyWrapper(BaseApp app)
    {
        if (app == null)
            return;

        _name = app.LocalizedDisplayName;
        _desc = app.LocalizedDescription;
        // With no bitmask object the text is empty; otherwise it is the flags text, such as "Win,
        // Linux".
        _OSInfo = app.OS_Compatibilty != null ? app.OS_Compatibilty.DisplayString : string.Empty;
        // A blank or whitespace-only culture name becomes empty; any other value has surrounding
        // whitespace removed.
        _appCulture = !string.IsNullOrWhiteSpace(app.AppRuntimeCultureInfoName) ? app.AppRuntimeCultureInfoName.Trim() : string.Empty;

        _globalID = app.GlobalID;
        _version = app.VersionString;
        // Same rule as the culture name: blank becomes empty, otherwise it is trimmed.
        _versionDesc = !string.IsNullOrWhiteSpace(app.VersionDescription) ? app.VersionDescription.Trim() : string.Empty;
        // Unlike the trimmed fields, this and the other directly copied values may be null if the
        // app returns null.
        _minOAxVersion = app.MinRequiredApplicationVersion;

        // The group shows the enum name of the app's category.
        _group = app.Category.ToString();
        var keywords = app.GetLocalizedAppKeywords();
        // Keywords are shown one per line, so ["a", "b"] becomes "a\r\nb"; Trim only strips
        // whitespace at the very start and end of the joined text.
        _keywords = keywords.Count > 0 ? string.Join("\r\n", keywords).Trim() : string.Empty;

        _lic = app.LicenseBinding;
        // A missing signature is shown as an empty string.
        _signature = app.Signature ?? string.Empty;

        _locLangIDs = app.LocalizationLanguageIDs;
    }
}
