using System.Reflection;
using System.Text;
using ApplicationLogic;
using ApplicationLogic.Tasks;
using HeadlessFramework;
using TelraDor.Host;

namespace TelraDor.McpStart;

/// <summary>
/// Starts the MCP server of openAnalyzerX over one project: initialises the application as the
/// command line does (settings, language, licence chain), opens the project, and serves it while
/// the MCP licence switches the server on. Ctrl+C stops it.
/// Usage: TelraDor.McpStart -p Project.oapx. Exit codes: 0 after Ctrl+C, 1 otherwise.
/// </summary>
internal static class Program
{
    private static int Main(string[] args)
    {
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        string shellWorkDir = Directory.GetCurrentDirectory();

        string? projectPath = null;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] is "-p" && i + 1 < args.Length)
                projectPath = args[++i];
        }

        if (string.IsNullOrWhiteSpace(projectPath))
        {
            Write("Usage: TelraDor.McpStart -p <project.oapx>");
            return 1;
        }

        // Relative paths name files in the shell's directory; the application changes it.
        projectPath = Path.GetFullPath(projectPath, shellWorkDir);

        // The command line's start: settings, language, application; it exits with code 1 when
        // the licence chain refuses.
        OpenAnalyzerXCL.LoadApplication();
        var application = OpenAnalyzerXCL.Application!;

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

            return Serve(application, project).GetAwaiter().GetResult();
        }
        finally
        {
            project.Database?.Close();
            Project.UnlockProject(projectPath, application);
        }
    }

    private static async Task<int> Serve(Application application, Project project)
    {
        var stopped = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        Console.CancelKeyPress += (_, e) =>
        {
            e.Cancel = true;
            stopped.TrySetResult();
        };

        var log = new NLogMcpLog();
        var apps = OaxMcpServer.LoadAppStore(application, log);
        await using var server = OaxMcpServer.Start(application, project, log, () => apps);
        Write("MCP endpoint: " + server.Endpoint);
        Write("PIN: " + server.Pin);
        Write("Data classes: " + server.Policy.Describe());
        Write("Ctrl+C stops the server.");
        await stopped.Task.ConfigureAwait(false);
        Write("Stopping the MCP server...");
        return 0;
    }

    private static void Write(string? msg) => OpenAnalyzerXCL.WriteConsoleOutput(msg);

    private static void WriteException(Exception ex) => OpenAnalyzerXCL.WriteException(ex);
}
