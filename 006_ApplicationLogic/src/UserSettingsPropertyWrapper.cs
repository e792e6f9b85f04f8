/*
 * Editable property-grid view over UserSettings in which every setter writes straight through to
 * the settings object. Override directory paths are accepted only if, after expanding environment
 * variables, they name an existing directory. Blank input clears the path to an empty string. The
 * two table search limits are clamped to fixed ranges and rounded to multiples of their minimum.
 * IsOverrideDisabled is hidden and derived, so its change is announced by hand through
 * PropertyChanged when the override switch is set.
 */
using ApplicationLogic.ParameterSignatures;
using OAAppFrame.Settings;
using System;
using ApplicationLogic.Attributes;

using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.IO;

namespace ApplicationLogic;

public class UserSettingsPropertyWrapper : INotifyPropertyChanged
{        
    private UserSettings _userSettings = null;
    private SystemSettings _sysSettings = null;
    /// <summary>
    /// Each minimum also serves as the rounding step of its property, and each maximum is a
    /// multiple of it, so a clamped and rounded value stays inside the range.
    /// </summary>
    private const int _minTableSearchMaxDataRows = 1000;
    private const int _maxTableSearchMaxDataRows = 1000000;
    private const int _minTableSearchFetchRowPageSize = 1000;
    private const int _maxTableSearchFetchRowPageSize = 100000;

    /// <summary>
    /// Hidden from the grid; it is the negation of EnableSystemSettingsOverride and changes only
    /// when that property is set.
    /// </summary>
    [Browsable(false)]
    public bool IsOverrideDisabled
    {
        get { return ! _userSettings.EnableSystemSettingsOverride; }
    }

    [LocalizedDisplayName("T_EnableSystemSettingsOverride")]
    [LocalizedDescription("T_EnableSystemSettingsOverride")]
    [Category("SystemSettingsOverride")]
    [Localizable(true)]
    public bool EnableSystemSettingsOverride
    {
        get
        {
            return _userSettings.EnableSystemSettingsOverride;
        }
        set
        {
            // The value is stored before the event is raised, so a listener that reads
            // IsOverrideDisabled gets the new state.
            _userSettings.EnableSystemSettingsOverride = value; 
            // Manually raise event, since the property tag doesn't request update since the property being updated (e.g. ResolvedCustomDatabaseRootDir) is an another property
            NotifyPropertyChanged("IsOverrideDisabled"); 
        }
    }

    /// <summary>
    /// RefreshProperties.All makes the grid re-read every property after this one changes, so
    /// dependent entries update without a separate event.
    /// </summary>
    [LocalizedDisplayName("T_OverrideEnableCustomDatabaseRoot")]
    [LocalizedDescription("T_OverrideEnableCustomDatabaseRoot")]
    [Category("SystemSettingsOverride_CustomDB")]
    [Localizable(true)]
    [RefreshProperties(RefreshProperties.All)]
    public bool OverrideEnableCustomDatabaseRoot
    {
        get
        {
            return _userSettings.OverrideEnableCustomDatabaseRoot;
        }
        set
        {
            _userSettings.OverrideEnableCustomDatabaseRoot = value;
        }
    }

    [LocalizedDisplayName("T_OverrideCustomDatabaseRootDir")]
    [LocalizedDescription("T_OverrideCustomDatabaseRootDir")]
    [Category("SystemSettingsOverride_CustomDB")]
    [Localizable(true)]
    public string OverrideCustomDatabaseRootDir
    {
        get
        {
            return _userSettings.OverrideCustomDatabaseRootDir;
        }
        set
        {
            // Null, empty or whitespace input clears the override to an empty string instead of
            // storing it.
            if (String.IsNullOrWhiteSpace(value))
            {
                _userSettings.OverrideCustomDatabaseRootDir = String.Empty;
                return;
            }

            // Only allows override when environment variables are expanded are.. expsnaded to paths that exist.. 
            if (Directory.Exists(Environment.ExpandEnvironmentVariables(value)))
            {
                _userSettings.OverrideCustomDatabaseRootDir = value;
            }
        }
    }

    [LocalizedDisplayName("T_OverrideEnableInitialProjectRoot")]
    [LocalizedDescription("T_OverrideEnableInitialProjectRoot")]
    [Category("SystemSettingsOverride_ProjectDir")]
    [Localizable(true)]
    [RefreshProperties(RefreshProperties.All)]
    public bool OverrideEnableInitialProjectRoot
    {
        get { return _userSettings.OverrideEnableInitialProjectRoot; }
        set { _userSettings.OverrideEnableInitialProjectRoot = value; }
    }

    [LocalizedDisplayName("T_OverrideInitialProjectRootDir")]
    [LocalizedDescription("T_OverrideInitialProjectRootDir")]
    [Category("SystemSettingsOverride_ProjectDir")]
    [Localizable(true)]
    public string OverrideInitialProjectRootDir
    {
        get
        {
            return _userSettings.OverrideInitialProjectRootDir;
        }
        set
        {
            // Same rule as the custom database directory: blank input clears the value, and a
            // non-existing path leaves it unchanged.
            if (String.IsNullOrWhiteSpace(value))
            {
                _userSettings.OverrideInitialProjectRootDir = String.Empty;
                return;
            }            
            // Only allows override when environment variables are expanded are.. expsnaded to paths that exist.. 
            if (Directory.Exists(Environment.ExpandEnvironmentVariables(value)))
            {
                _userSettings.OverrideInitialProjectRootDir = value;
            }
        }
    }

    [LocalizedDisplayName("T_OverrideEnableWebfeatures")]
    [LocalizedDescription("T_OverrideEnableWebfeatures")]
    [Category("SystemSettingsOverride_Web")]
    [Localizable(true)]
    public bool OverrideEnableWebfeatures
    {
        get
        {
            return _userSettings.OverrideEnableWebfeatures;
        }
        set
        {
            _userSettings.OverrideEnableWebfeatures = value;            
        }
    }

    [LocalizedDisplayName("T_OverrideAutoInstallAppsOnStartup")]
    [LocalizedDescription("T_OverrideAutoInstallAppsOnStartup")]
    [Category("SystemSettingsOverride_Web")]
    [Localizable(true)]
    public bool OverrideAutoInstallAppsOnStartup
    {
        get
        {
            return _userSettings.OverrideAutoInstallAppsOnStartup;
        }
        set
        {
            _userSettings.OverrideAutoInstallAppsOnStartup = value;            
        }
    }

    [LocalizedDisplayName("T_OverrideAutoUpdateAppsOnStartup")]
    [LocalizedDescription("T_OverrideAutoUpdateAppsOnStartup")]
    [Category("SystemSettingsOverride_Web")]
    [Localizable(true)]
    public bool OverrideAutoUpdateAppsOnStartup
    {
        get
        {
            return _userSettings.OverrideAutoUpdateAppsOnStartup;
        }
        set
        {
            _userSettings.OverrideAutoUpdateAppsOnStartup = value;            
        }
    }
    
    [LocalizedDisplayName("T_TableSearchMaxDataRows")]
    [LocalizedDescription("T2_TableSearchMaxDataRows", _minTableSearchMaxDataRows, _maxTableSearchMaxDataRows)]
    [DisplayFormat(DataFormatString = "N0", ApplyFormatInEditMode = true)]
    [Category("TableSearch")]
    [Localizable(true)]
    public int TableSearchMaxDataRows {
        get {
            return _userSettings.TableSearchMaxDataRows;
        }
        set {
            // Values are clamped to 1,000 to 1,000,000 and then rounded to the nearest 1,000 with
            // halves rounded up. 2,499 becomes 2,000, 2,500 becomes 3,000, 500 becomes 1,000 and
            // 2,000,000 becomes 1,000,000.
            int outValue = value;
            int step = _minTableSearchMaxDataRows;
            int[] minmax = new int[] { _minTableSearchMaxDataRows, _maxTableSearchMaxDataRows };
            if (outValue < minmax[0]) { outValue = minmax[0]; }
            if (outValue > minmax[1]) { outValue = minmax[1]; }
            // The division is done in decimal so the midpoint rule applies exactly; integer
            // division would truncate instead.
            _userSettings.TableSearchMaxDataRows = (int) Math.Round(((decimal)outValue / (decimal)step), 0, MidpointRounding.AwayFromZero) * step;
        }
    }
    
    [LocalizedDisplayName("T_TableSearchFetchRowPageSize")]
    [LocalizedDescription("T2_TableSearchFetchRowPageSize", _minTableSearchFetchRowPageSize, _maxTableSearchFetchRowPageSize)]
    [DisplayFormat(DataFormatString = "N0", ApplyFormatInEditMode = true)]
    [Category("TableSearch")]
    [Localizable(true)]
    public int TableSearchFetchRowPageSize {
        get {
            return _userSettings.TableSearchFetchRowPageSize;
        }
        set {
            // Clamped to 1,000 to 100,000 and rounded to the nearest 1,000 the same way, so 45,600
            // becomes 46,000 and 250 becomes 1,000.
            int outValue = value;
                                    const int step = _minTableSearchFetchRowPageSize;
                int[] minmax = new int[] { _minTableSearchFetchRowPageSize, _maxTableSearchFetchRowPageSize };
            if (outValue < minmax[0]) { outValue = minmax[0]; }
            if (outValue > minmax[1]) { outValue = minmax[1]; }
            _userSettings.TableSearchFetchRowPageSize = (int)Math.Round(((decimal)outValue / (decimal)step), 0, MidpointRounding.AwayFromZero) * step;
        }
    }

    [LocalizedDisplayName("T_Language")]
    [LocalizedDescription("T_Language")]
    [Category("Misc")]
    [Localizable(true)]
    [TypeConverter(typeof(LanguageConverter))]
    public string Language
    {
        get
        {
            // The grid's Language entry reads and writes the LanguageFile setting.
            return _userSettings.LanguageFile;
        }
        set
        {
            _userSettings.LanguageFile = value;
        }
    }

    public UserSettingsPropertyWrapper(UserSettings userSet, SystemSettings sysSet)
    {
        _userSettings = userSet;
        _sysSettings = sysSet;
    }

    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// Raises the event only when there are subscribers; EnableSystemSettingsOverride's setter uses
    /// it to announce IsOverrideDisabled.
    /// </summary>
    public void NotifyPropertyChanged(string propName)
    {
        if (PropertyChanged != null)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
    }
}
