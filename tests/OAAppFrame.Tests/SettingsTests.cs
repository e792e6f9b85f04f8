/*
 * Round-trips the settings classes through XmlSerializer files and checks what they derive after
 * loading: folder paths with environment variables and relative parts resolved to full paths,
 * folders created only when allowed, a normalized culture whitelist, session values stored by key,
 * and user overrides resolved like system folders. Environment variables set here stay set for the
 * rest of the process.
 */
using System.Xml.Serialization;
using OAAppFrame.Settings;

namespace OAAppFrame.Tests;

public class SettingsTests
{
    /// <summary>
    /// Serializes to the file and reads it back; the using statement closes the write stream first,
    /// so the read sees the complete file.
    /// </summary>
    static T RoundTrip<T>(T poValue, string psFile)
    {
        var oSerializer = new XmlSerializer(typeof(T));
        using (var oOut = File.Create(psFile)) oSerializer.Serialize(oOut, poValue);
        using var oIn = File.OpenRead(psFile);
        return (T)oSerializer.Deserialize(oIn)!;
    }

    [Fact]
    public void SystemConfig_RoundTrips_AndResolvesEnvironmentAndRelativePaths()
    {
        using var oDir = new TempDir();
        Environment.SetEnvironmentVariable("OAAPPFRAME_TEST_ROOT", oDir.Path);
        var oSettings = new SystemSettings { UserDir = @"%OAAPPFRAME_TEST_ROOT%\user\", BackupDir = "$OAAPPFRAME_TEST_ROOT/backup", TestDataDir = @".\repository\Testdaten", KeepProjectBackupFilesMaxDays = 7 };

        SystemSettings oLoaded = RoundTrip(oSettings, oDir.File("SystemConfig.xml"));

        Assert.Equal(7, oLoaded.KeepProjectBackupFilesMaxDays);
        Assert.Equal(Path.Combine(oDir.Path, "user"), oLoaded.ResolvedUserDir);
        if (!OperatingSystem.IsWindows())
        {
            Assert.Equal(Path.Combine(oDir.Path, "backup"), oLoaded.ResolvedBackupDir);
        }
        // A relative path is taken against the current directory, so ".\repository\Testdaten"
        // becomes current/repository/Testdaten.
        Assert.Equal(Path.Combine(Environment.CurrentDirectory, "repository", "Testdaten"), oLoaded.ResolvedTestDataDir);
        // An unset variable stays as written.
        oLoaded.TemplateDir = "%OAAPPFRAME_TEST_UNSET%";
        Assert.EndsWith("%OAAPPFRAME_TEST_UNSET%", oLoaded.ResolvedTemplateDir);
    }

    [Fact]
    public void CheckDirectories_CreatesMissingFolders_OnlyWhenAllowed()
    {
        using var oDir = new TempDir();
        var oSettings = new SystemSettings();
        // Points each public string field ending in Dir, bar RepositorySubDir, at a missing folder
        // named after the field.
        foreach (var oField in typeof(SystemSettings).GetFields().Where(f => f.FieldType == typeof(string) && f.Name.EndsWith("Dir") && f.Name != "RepositorySubDir"))
        {
            oField.SetValue(oSettings, Path.Combine(oDir.Path, oField.Name));
        }

        var oErrors = new Dictionary<string, Exception>();
        // The user folder is missing and may not be made, so it is reported under its resolved
        // path and nothing is created.
        Assert.False(oSettings.CheckDirectories(false, ref oErrors));
        Assert.Contains(oSettings.ResolvedUserDir, oErrors.Keys);
        Assert.False(Directory.Exists(oSettings.ResolvedUserDir));

        // A null dictionary is accepted by ref; Assert.Empty below needs the method to have
        // supplied one.
        oErrors = null;
        Assert.True(oSettings.CheckDirectories(true, ref oErrors));
        Assert.Empty(oErrors);
        Assert.True(Directory.Exists(oSettings.ResolvedBackupDir));
        Assert.True(Directory.Exists(oSettings.ResolvedApplicationBuildDir));
    }

    [Fact]
    public void CultureWhiteList_KeepsKnownNames_MapsNeutralOnes_DropsUnknown()
    {
        var oSettings = new SystemSettings { RuntimeCultureInfoNamesWhiteList = "de; EN-us;;xx-nowhere" };

        // "de" maps to "de-DE" and "EN-us" to "en-US"; the empty and unknown entries are dropped.
        HashSet<string> oList = oSettings.GetRuntimeCultureInfoNamesWhiteList();

        Assert.Equal(new[] { "de-DE", "en-US" }, oList.OrderBy(s => s));
        Assert.Empty(new SystemSettings { RuntimeCultureInfoNamesWhiteList = " " }.GetRuntimeCultureInfoNamesWhiteList());
    }

    [Fact]
    public void SessionAndMcpSettings_RoundTrip()
    {
        using var oDir = new TempDir();
        var oSession = new SessionSettings();
        oSession.SetStringValue("Dir", "a<b>&c");
        // Setting a key again replaces its value, so one string entry remains.
        oSession.SetStringValue("Dir", "C:\\data");
        oSession.SetNumericValue("Count", 42);

        SessionSettings oLoaded = RoundTrip(oSession, oDir.File("session.xml"));

        Assert.Equal("C:\\data", oLoaded.GetStringValue("Dir", ""));
        Assert.Equal(42, oLoaded.GetNumericValue("Count", 0));
        Assert.Equal(-1, oLoaded.GetNumericValue("Missing", -1));
        Assert.Single(oLoaded.StringValueList);

        var oMcp = new McpSettings { McpMaxSessions = 9, EnableMcpServer = true };
        McpSettings oMcpLoaded = RoundTrip(oMcp, oDir.File(McpSettings.FileName));
        Assert.Equal(9, oMcpLoaded.McpMaxSessions);
        // The switch is never read from the file.
        Assert.False(oMcpLoaded.EnableMcpServer);
    }

    [Fact]
    public void UserSettings_RoundTrip_AndResolveOverridesLikeSystemSettings()
    {
        using var oDir = new TempDir();
        Environment.SetEnvironmentVariable("OAAPPFRAME_TEST_USER", oDir.Path);
        var oUser = new UserSettings { LanguageFile = "EN", TableSearchMaxDataRows = 5000, OverrideCustomDatabaseRootDir = @"%OAAPPFRAME_TEST_USER%\db\" };

        UserSettings oLoaded = RoundTrip(oUser, oDir.File("UserConfig_v1_5.xml"));

        Assert.Equal("EN", oLoaded.LanguageFile);
        Assert.Equal(5000, oLoaded.TableSearchMaxDataRows);
        var oSystem = new SystemSettings { CustomDatabaseRootDir = Path.Combine(oDir.Path, "db") };
        // The override goes through the same resolution as the system's CustomDatabaseRootDir, so
        // both give the same full path.
        Assert.Equal(oSystem.ResolvedCustomDatabaseRootDir, oLoaded.ResolvedCustomDatabaseRootDir);
        // An override left unset resolves to an empty string.
        Assert.Equal("", oLoaded.ResolvedInitialProjectRootDir);
    }
}
