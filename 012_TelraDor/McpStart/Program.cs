using System.Reflection;
using System.Text;
using System.Xml.Serialization;
using ApplicationLogic;
using ApplicationLogic.Helper;
using ApplicationLogic.Tasks;
using NLog;
using TelraDor.Host;

namespace TelraDor.McpStart;

/// <summary>
/// Starts the MCP server of openAnalyzerX over one project: initialises the application as the
/// command line does (settings, language, licence chain), opens the project, and serves it while
/// the MCP licence switches the server on. Ctrl+C stops it.
/// Usage: TelraDor.McpStart -p Project.oapx [-port N]. Exit codes: 0 after Ctrl+C, 1 otherwise.
/// </summary>
internal static class Program
{
    private static readonly Logger _Logger = LogManager.GetLogger("Framework");

    private static int Main(string[] args)
    {
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        string shellWorkDir = Directory.GetCurrentDirectory();

        string? projectPath = null;
        int port = 0;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] is "-p" && i + 1 < args.Length)
                projectPath = args[++i];
            else if (args[i] is "-port" && i + 1 < args.Length && int.TryParse(args[++i], out var p))
                port = p;
        }

        if (string.IsNullOrWhiteSpace(projectPath))
        {
            Write("Usage: TelraDor.McpStart -p <project.oapx> [-port <tcp port on 127.0.0.1>]");
            return 1;
        }

        // Relative paths name files in the shell's directory; the application changes it.
        projectPath = Path.GetFullPath(projectPath, shellWorkDir);

        var application = LoadApplication();
        if (application == null)
            return 1;

        if (!File.Exists(projectPath))
        {
            Write(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_FileNotExist, projectPath));
            return 1;
        }

        Write(string.Format("{0} v{1}", Assembly.GetExecutingAssembly().GetName().Name, Application.ApplicationVersionRevision));
        Project project;
        try
        {
            project = Project.LoadProject(projectPath, application, new NonCancelableTask(), false);
        }
        catch (Exception ex)
        {
            WriteException(ex);
            return 1;
        }

        try
        {
            // Only a valid MCP licence (*.oamlx) switches the server on.
            if (!application.SystemSettings.Mcp.EnableMcpServer)
            {
                Write("The MCP server is off: no valid MCP licence (" + Application.McpLicenseFileExtension + ") was found beside the programme licence.");
                return 1;
            }

            return Serve(application, project, port).GetAwaiter().GetResult();
        }
        finally
        {
            project.Database?.Close();
            Project.UnlockProject(projectPath, application);
        }
    }

    private static async Task<int> Serve(Application application, Project project, int port)
    {
        var stopped = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        Console.CancelKeyPress += (_, e) =>
        {
            e.Cancel = true;
            stopped.TrySetResult();
        };

        await using var server = OaxMcpServer.Start(application, project, port: port);
        Write("MCP endpoint: " + server.Endpoint);
        Write("PIN: " + server.Pin);
        Write("Data classes: " + server.Policy.Describe());
        Write("Ctrl+C stops the server.");
        await stopped.Task.ConfigureAwait(false);
        Write("Stopping the MCP server...");
        return 0;
    }

    /// <summary>The command line's start: settings, language, application, licence chain. Null when it refuses.</summary>
    private static Application? LoadApplication()
    {
        var assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version;
        var application = new Application();
        Application.ApplicationVersion = assemblyVersion.ToString(3);
        Application.ApplicationVersionRevision = string.Format("{0} ({1})", assemblyVersion.ToString(3), assemblyVersion.Revision);
        var startPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        string sysConfigPath = Path.Combine(startPath, "SystemConfig.xml");

        OAAppFrame.Settings.SystemSettings sysSet;
        try
        {
            sysSet = Deserialize<OAAppFrame.Settings.SystemSettings>(sysConfigPath);
        }
        catch (Exception ex)
        {
            _Logger.Error(ex, "Error loading SystemConfig");
            Write("No valid <SystemConfig.xml> could be loaded. Please put a valid <SystemConfig.xml> file to this location: " + sysConfigPath + ".");
            return null;
        }

        sysSet.SetMainAppVersion(assemblyVersion);
        OAAppFrame.Settings.UserSettings usrSet;
        try
        {
            usrSet = Deserialize<OAAppFrame.Settings.UserSettings>(Path.Combine(sysSet.ResolvedUserDir, "UserConfig_v1_5.xml"));
        }
        catch
        {
            usrSet = new OAAppFrame.Settings.UserSettings();
        }

        if (string.IsNullOrWhiteSpace(usrSet.LanguageFile) && !string.IsNullOrWhiteSpace(sysSet.DefaultLanguageFile))
            usrSet.LanguageFile = sysSet.DefaultLanguageFile.Trim().ToUpper();
        if (string.IsNullOrWhiteSpace(usrSet.FeatureFile) && !string.IsNullOrWhiteSpace(sysSet.DefaultFeatureFile))
            usrSet.FeatureFile = sysSet.DefaultFeatureFile.Trim();

        OAAppFrame.Handlers.LanguageHandler langH;
        try
        {
            var langPath = Path.Combine(startPath, sysSet.RepositorySubDir, Application.LanguageSubDir, usrSet.LanguageFile + ".xml");
            langH = File.Exists(langPath) ? Application.LoadLanguage(langPath, usrSet.LanguageFile) : new OAAppFrame.Handlers.LanguageHandler();
        }
        catch
        {
            langH = new OAAppFrame.Handlers.LanguageHandler();
        }

        try
        {
            application.InitApplication(startPath, sysConfigPath, sysSet, usrSet, langH);
        }
        catch (Exception ex)
        {
            WriteException(ex);
            return null;
        }

        var texts = Application.LanguageHandler.AllText.Messages.Warnings;
        if (Application.InitLegacyListErrors?.Count > 0)
        {
            Write(texts.T_StartupLicenseCertIssuesHeader);
            foreach (var msg in Application.InitLegacyListErrors)
                Write(msg);
            Write(texts.T_StartupContactSupport);
        }

        if (Application.InitLicenseErrors?.Count > 0)
        {
            Write(texts.T_StartupLicenseCertIssuesHeader);
            foreach (var err in Application.InitLicenseErrors)
                Write(err);
            return null;
        }

        return application;
    }

    private static T Deserialize<T>(string path)
    {
        var serializer = new XmlSerializer(typeof(T));
        using var reader = new StreamReader(path, Encoding.UTF8);
        return (T)serializer.Deserialize(reader)!;
    }

    private static void Write(string? msg) =>
        Console.WriteLine(ConsolePrintHelper.GetConsoleReadyMessageLine(msg ?? string.Empty, false));

    private static void WriteException(Exception ex)
    {
        _Logger.Error(ex.Message);
        Write(ConsolePrintHelper.GetConsoleReadyMessageLine(ex.Message, throwError: true));
    }
}
