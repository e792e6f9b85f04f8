using System.Diagnostics;
using System.Xml.Linq;
using ApplicationLogic;
using ApplicationLogic.Apps;
using dorvitec.SylaNo.Hosting;
using dorvitec.SylaNo.Instances;
using dorvitec.SylaNo.Logging;
using dorvitec.SylaNo.Service;
using dorvitec.SylaNo.Transport;
using OAAppFrame.Common;
using TelraDor.Providers;

namespace TelraDor.Host;

/// <summary>
/// The MCP server of the running instance: the egress policy of the MCP licence, the tool registry
/// over every provider, the host on the TCP loopback listener, the instance file and, where
/// switched on, the registration with the dorvitec MCP service. Disposing it takes all of that
/// down again.
/// </summary>
public sealed class OaxMcpServer : IAsyncDisposable
{
    private readonly McpTcpListener _listener;
    private readonly McpInstanceRegistry _instances;
    private readonly McpServiceRegistrar? _registrar;
    private readonly IMcpLog _log;
    private bool _disposed;

    private OaxMcpServer(OaxMcpContext context, OaxToolRegistry registry, McpServerHost host, McpTcpListener listener,
        McpInstanceRegistry instances, McpServiceRegistrar? registrar, IOaxEgressPolicy policy, IMcpLog log)
    {
        Context = context;
        Registry = registry;
        Host = host;
        Policy = policy;
        _listener = listener;
        _instances = instances;
        _registrar = registrar;
        _log = log;
    }

    public OaxMcpContext Context { get; }

    public OaxToolRegistry Registry { get; }

    public McpServerHost Host { get; }

    public IOaxEgressPolicy Policy { get; }

    public string Endpoint => Host.Endpoint;

    public string Pin => Context.Pins.Pin;

    /// <summary>Every tool provider of the product, in the order the registry offers them.</summary>
    public static IReadOnlyList<IOaxSubToolProvider> CreateProviders(IOaxMcpContext context) =>
    [
        new InstanceInfoToolProvider(context),
        new SessionToolProvider(context),
        new AppStoreToolProvider(context),
        new ConceptDocsToolProvider(context),
        new AppDocsToolProvider(context),
        new ProjectStructureToolProvider(context),
        new ProjectViewToolProvider(context),
        new ProjectEditToolProvider(context),
        new ProjectExecutionToolProvider(context),
        new ColumnStatisticsToolProvider(context),
        new ResourcePoolToolProvider(context),
        new AppSourceToolProvider(context),
    ];

    /// <summary>The limits of the settings, on the strict defaults.</summary>
    public static McpLimits LimitsFrom(OAAppFrame.Settings.McpSettings settings) => McpLimits.Strict with
    {
        MaxSessions = settings.McpMaxSessions,
        KeepAlivePingInterval = TimeSpan.FromSeconds(settings.McpKeepAlivePingSeconds),
        MaxMissedPings = settings.McpMaxMissedPings,
    };

    /// <summary>
    /// The app store of the start: one app per <c>*.oatx</c> file in the installed apps
    /// (<c>ResolvedTemplateDir</c>) and the apps shipped with the program
    /// (<c>ResolvedProgramTemplateDir</c>), each the XML of <c>XMLFunctions.ObjectToString(app,
    /// Application.EXTRA_TYPES)</c>, read into the app kind its root element names. A file that
    /// can't be read is logged and skipped; a missing folder is no error. The template licences
    /// decide which apps count as not licensed.
    /// </summary>
    public static List<BaseApp> LoadAppStore(Application application, IMcpLog log)
    {
        var apps = new List<BaseApp>();
        foreach (string dir in new[] { application.SystemSettings.ResolvedTemplateDir, application.SystemSettings.ResolvedProgramTemplateDir })
        {
            if (string.IsNullOrWhiteSpace(dir) || !Directory.Exists(dir))
                continue;
            foreach (string file in Directory.GetFiles(dir, "*" + Application.TemplateFileExtension))
            {
                try
                {
                    string xml = File.ReadAllText(file);
                    Type? kind = typeof(BaseApp).Assembly.GetType(typeof(BaseApp).Namespace + "." + XDocument.Parse(xml).Root!.Name.LocalName);
                    if (kind == null || !kind.IsSubclassOf(typeof(BaseApp)))
                        throw new InvalidDataException("The root element names no app kind.");
                    var app = (BaseApp)XMLFunctions.StringToObject(xml, kind, Application.EXTRA_TYPES);
                    app.IsNotLicensedToolTip = application.TemplateLicenses?.HasExecuteRights(app) != true;
                    apps.Add(app);
                }
                catch (Exception exception)
                {
                    log.Warn("MCP: the app file " + file + " could not be read; it is left out.", exception);
                }
            }
        }

        return apps;
    }

    /// <summary>
    /// Starts the server over the open project. The caller checks
    /// <c>SystemSettings.Mcp.EnableMcpServer</c> first; a policy passed in replaces the one of the
    /// settings (tests).
    /// </summary>
    public static OaxMcpServer Start(Application application, Project project, IMcpLog? log = null,
        Func<IReadOnlyList<BaseApp>>? appStore = null, IOaxEgressPolicy? policy = null)
    {
        ArgumentNullException.ThrowIfNull(application);
        var settings = application.SystemSettings.Mcp;
        log ??= new NLogMcpLog();
        if (policy == null)
        {
            policy = OaxEgressPolicy.Parse(settings.McpAllowedDataClasses, out var unknown);
            if (unknown.Count > 0)
                log.Warn("MCP: unknown data classes in the settings were left out: " + string.Join(", ", unknown) + ".");
        }

        log.Info("MCP: data classes served: " + policy.Describe() + ".");
        var context = new OaxMcpContext(application, project, policy, log, appStore);
        var registry = new OaxToolRegistry(context, policy, log, CreateProviders(context), settings.EnableMcpFirstCallBriefing);
        var listener = new McpTcpListener();
        string channel = settings.McpServiceServerName + "-" + Environment.ProcessId;
        McpServiceRegistrar? registrar = settings.EnableMcpServiceRegistration
            ? new McpServiceRegistrar(new McpServiceRegistrarOptions
            {
                ServerName = settings.McpServiceServerName,
                Display = Application.ApplicationName,
                Title = project.ProjectName,
                ChannelPipeName = channel,
                MaxSessions = settings.McpMaxSessions,
                ServicePipeName = settings.McpServicePipe,
            }, log)
            : null;

        McpServerHost host;
        try
        {
            host = new McpServerHost(new McpServerHostOptions
            {
                Listener = listener,
                ToolProvider = registry,
                ServerName = "openAnalyzerX",
                ServerVersion = Application.ApplicationVersion,
                Limits = LimitsFrom(settings),
                Log = log,
                AttachSource = registrar,
                Instructions = () => OaxMcpPrimer.BuildInstructions(policy, registrar?.InstanceId),
                SessionClosed = sessionId =>
                {
                    context.ForgetSession(sessionId);
                    registry.ForgetSession(sessionId);
                },
                ListenerStopped = error => log.Error("MCP: the listener stopped; the server accepts no more clients.", error),
            });
            context.Prompt = host;
            context.CallQueue = host;
            context.InstanceId = () => registrar?.InstanceId;
            host.Start();
        }
        catch
        {
            listener.DisposeAsync().AsTask().GetAwaiter().GetResult();
            throw;
        }

        registrar?.Start();
        var instances = new McpInstanceRegistry(application.SystemSettings.ResolvedMcpInstanceDir, log);
        try
        {
            using var process = Process.GetCurrentProcess();
            instances.Publish(new McpInstanceDescriptor
            {
                Endpoint = host.Endpoint,
                PipeName = registrar == null ? null : channel,
                ProcessId = Environment.ProcessId,
                ProcessName = process.ProcessName,
                MachineName = Environment.MachineName,
                AppName = Application.ApplicationName,
                AppVersion = Application.ApplicationVersion,
                Title = project.ProjectName,
                StartedUtc = DateTime.UtcNow,
            });
        }
        catch (Exception exception)
        {
            // Clients that know the endpoint still reach the server.
            log.Warn("MCP: the instance file could not be written.", exception);
        }

        return new OaxMcpServer(context, registry, host, listener, instances, registrar, policy, log);
    }

    public async ValueTask DisposeAsync()
    {
        if (_disposed)
            return;
        _disposed = true;
        _instances.Withdraw();
        if (_registrar != null)
            await _registrar.DisposeAsync().ConfigureAwait(false);
        await Host.DisposeAsync().ConfigureAwait(false);
        // The host does not own the listener: it goes after the host.
        await _listener.DisposeAsync().ConfigureAwait(false);
        _log.Info("MCP: server closed.");
    }
}
