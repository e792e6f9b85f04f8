/*
 * Read-only, text-only view of SystemSettings for a property grid, grouped by the Category
 * attributes. Each getter reads the settings object again on every call, so the grid shows current
 * values. Non-string values are shown as upper-cased text. Some entries get a "(**) " prefix to
 * mark that user overrides of system settings are active. For the two root directories, the prefix
 * also requires the matching override flag and a user path equal to the system path. The shown
 * value is always the system setting, never the user's.
 */
using ApplicationLogic.ParameterSignatures;
using OAAppFrame.Settings;
using System;
using ApplicationLogic.Attributes;

using System.ComponentModel;
using AttributeCollection = System.ComponentModel.AttributeCollection;
using EditorAttribute = System.ComponentModel.EditorAttribute;

namespace ApplicationLogic;

/// <summary>
/// No property has a setter, so the grid cannot change any system setting through this class.
/// </summary>
public class SystemSettingsPropertyWrapper
{        
    /// <summary>
    /// Both references stay null until the constructor runs; getters dereference them without
    /// checks, so null arguments make reading those properties throw.
    /// </summary>
    private SystemSettings _sysSettings = null;
    private UserSettings _userSettings = null;

    [Category("General")]
    public string RegisterApplicationFileExtension
    {
        get
        {
            // The value is shown as text through ToString and then upper-cased, so a True becomes
            // TRUE.
            return _sysSettings.RegisterApplicationFileExtension.ToString().ToUpper();
        }
    }

    [Category("General")]
    public string GetUpdateBasePathURL
    {
        get
        {
            return _sysSettings.GetUpdateBasePathURL;
        }
    }

    [Category("General")]
    public string DorvitecForumUrl
    {
        get
        {
            return _sysSettings.DorvitecForumUrl;
        }
    }

    [Category("General")]
    public string GetUpdateSubPathURL
    {
        get
        {
            return _sysSettings.GetUpdateSubPathURL;
        }
    }

    [Category("General")]
    public string EnableWebfeatures
    {
        get
        {
            string overrideString = string.Empty;
            // The marker depends only on the global override switch, not on any specific override
            // flag; with the switch on and the setting false, the grid shows "(**) FALSE".
            if (_userSettings.EnableSystemSettingsOverride)
            {
                overrideString = "(**) ";
            }
            return overrideString + _sysSettings.EnableWebfeatures.ToString().ToUpper();
        }
    }

    [Category("General")]
    public string AutoUpdateAppsOnStartup
    {
        get
        {
            string overrideString = string.Empty;
            if (_userSettings.EnableSystemSettingsOverride)
            {
                overrideString = "(**) ";
            }
            return overrideString + _sysSettings.AutoUpdateAppsOnStartup.ToString().ToUpper();
        }
    }

    [Category("General")]
    public string AutoInstallAppsOnStartup
    {
        get
        {
            string overrideString = string.Empty;
            if (_userSettings.EnableSystemSettingsOverride)
            {
                overrideString = "(**) ";
            }
            return overrideString + _sysSettings.AutoInstallAppsOnStartup.ToString().ToUpper();
        }
    }

    [Category("General")]
    public string EnableCustomDatabaseRoot
    {
        get
        {
            string overrideString = string.Empty;
            if (_userSettings.EnableSystemSettingsOverride)
            {
                overrideString = "(**) ";
            }
            return overrideString + _sysSettings.EnableCustomDatabaseRoot.ToString().ToUpper();
        }
    }

    [Category("General")]
    public string RuntimeCultureInfoNamesWhiteList
    {
        get
        {
            return _sysSettings.RuntimeCultureInfoNamesWhiteList;
        }
    }

    [Category("General")]
    public string ResourcePoolExtensionWhiteList
    {
        get
        {
            return _sysSettings.ResourcePoolExtensionWhiteList;
        }
    }
    
    [Category("Directories")]    
    public string ResolvedProgramTemplateDir
    {
        get { return _sysSettings.ResolvedProgramTemplateDir; }
    }

    [Category("Directories")]    
    public string ResolvedDefaultDataDir
    {
        get { return _sysSettings.ResolvedDefaultDataDir; }
    }

    [Category("Directories")]    
    public string ResolvedTestDataDir
    {
        get { return _sysSettings.ResolvedTestDataDir; }
    }

    [Category("Directories")]    
    public string ResolvedResourceTemplatesDir
    {
        get { return _sysSettings.ResolvedResourceTemplatesDir; }
    }

    [Category("Directories")]    
    public string ResolvedApplicationTempDir
    {
        get { return _sysSettings.ResolvedApplicationTempDir; }
    }

    [Category("Directories")]    
    public string ResolvedApplicationVersionFlagDir
    {
        get { return _sysSettings.ResolvedApplicationVersionFlagDir; }
    }

    [Category("Directories")]    
    public string ResolvedApplicationBuildDir
    {
        get { return _sysSettings.ResolvedApplicationBuildDir; }
    }

    [Category("Directories")]    
    public string ResolvedApplicationDownloadDir
    {
        get { return _sysSettings.ResolvedApplicationDownloadDir; }
    }

    [Category("Directories")]    
    public string ResolvedCustomDatabaseRootDir
    {
        get 
        {
            string overrideString = string.Empty;
            // All three conditions must hold: the global switch, the custom database override
            // flag, and a resolved user directory equal, by ordinal comparison, to the resolved
            // system directory. If the paths differ only in case, no marker is shown.
            if (_userSettings.EnableSystemSettingsOverride && 
                _userSettings.OverrideEnableCustomDatabaseRoot && 
                string.Equals(_userSettings.ResolvedCustomDatabaseRootDir, _sysSettings.ResolvedCustomDatabaseRootDir))
            {
                overrideString = "(**) ";
            }
            return overrideString + _sysSettings.ResolvedCustomDatabaseRootDir;
        }
    }

    [Category("Directories")]    
    public string ResolvedInitialProjectRootDir
    {
        get 
        {
            string overrideString = string.Empty;
            // Same three-part rule as for the custom database root, using the initial project root
            // flag and paths.
            if (_userSettings.EnableSystemSettingsOverride && 
                _userSettings.OverrideEnableInitialProjectRoot && 
                string.Equals(_userSettings.ResolvedInitialProjectRootDir, _sysSettings.ResolvedInitialProjectRootDir))
            {
                overrideString = "(**) ";
            }
            return overrideString + _sysSettings.ResolvedInitialProjectRootDir;
        }
    }

    [Category("Directories")]    
    public string ResolvedBackupDir
    {
        get { return _sysSettings.ResolvedBackupDir; }
    }

    [Category("Directories")]    
    public string ResolvedTemplateDir
    {
        get { return _sysSettings.ResolvedTemplateDir; }
    }

    [Category("Directories")]    
    public string ResolvedTemplateDirWritePermission
    {
        // Write permission is shown as upper-cased text, like the other non-string values.
        get { return _sysSettings.ResolvedTemplateDirWritePermission.ToString().ToUpper(); }
    }

    [Category("Directories")]    
    public string ResolvedTemplateDownloadDir
    {
        get { return _sysSettings.ResolvedTemplateDownloadDir; }
    }

    [Category("Directories")]    
    public string ResolvedTemplateDownloadDirWritePermission
    {
        get { return _sysSettings.ResolvedTemplateDownloadDirWritePermission.ToString().ToUpper(); }
    }

    [Category("Directories")]    
    public string ResolvedApplicationLicenseDir
    {
        get { return _sysSettings.ResolvedApplicationLicenseDir; }
    }

    [Category("Directories")]    
    public string ResolvedTemplateLicenseDir
    {
        get { return _sysSettings.ResolvedTemplateLicenseDir; }
    }

    [Category("Directories")]    
    public string ResolvedUserDir
    {
        get { return _sysSettings.ResolvedUserDir; }
    }
    
    /// <summary>
    /// The objects are stored by reference rather than copied into fields, so later changes to them
    /// show up on the next read.
    /// </summary>
    public SystemSettingsPropertyWrapper(SystemSettings sysSet, UserSettings userSettings)
    {
        _sysSettings = sysSet;
        _userSettings = userSettings;
    }
}
