/*
 * Builds one running MCP server per test class over a small project and connects the MCP SDK
 * client to it over loopback TCP. InitializeAsync runs once before the class's tests. It makes a
 * temporary directory, puts settings and a resource pool into the Application by reflection,
 * writes doc files, and creates a project with a database. The project holds two calculation apps
 * (Calc under group Data, Sum under the root) and a table T1 registered as Calc's result. Only
 * then does it start the server and connect the main client. Tests call tools through CallAsync,
 * steer approvals with Accept and read the approval questions from Asked. DisposeAsync closes the
 * client before the server, then the database and the directory.
 */
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json;
using ApplicationLogic;
using ApplicationLogic.Apps;
using ApplicationLogic.DataObjects;
using ApplicationLogic.ParameterSignatures;
using ApplicationLogic.ResourcePools;
using ApplicationLogic.Scripting.ScriptTemplates;
using ApplicationLogic.Tree;
using dorvitec.SylaNo.Logging;
using ModelContextProtocol.Client;
using ModelContextProtocol.Protocol;
using TelraDor.Host;

namespace TelraDor.Tests;

/// <summary>
/// One MCP server per test class over a project the fixture makes (behind the licence: the
/// application's settings are set directly, no licence is read), an egress policy that serves
/// every data class, and the SDK's own client over 127.0.0.1 that answers the server's questions:
/// the pin with the instance's pin, every approval with <see cref="Accept"/>.
/// </summary>
public sealed class McpServerFixture : IAsyncLifetime
{
    /// <summary>
    /// Caps each TCP connect, client handshake and tool call at 30 seconds, so a hang fails the
    /// test instead of blocking it.
    /// </summary>
    public static readonly TimeSpan Bound = TimeSpan.FromSeconds(30);
    /// <summary>
    /// Fixed global ids let tests name the store apps in tool arguments and let WriteDocs name
    /// Calc's doc file after its id.
    /// </summary>
    public const string CalcId = "calc_1b7f3d2e-0000-4000-8000-000000000001";
    public const string SumId = "sum_2c8a4e3f-0000-4000-8000-000000000002";

    /// <summary>
    /// A new GUID per fixture instance, so each test class gets a directory of its own.
    /// </summary>
    public string Dir { get; } = Path.Combine(Path.GetTempPath(), "mcp_tests_" + Guid.NewGuid().ToString("N"));
    public Application Application { get; private set; } = null!;
    public Project Project { get; private set; } = null!;
    /// <summary>
    /// Returned by the app-store delegate passed to Start; it holds the two calculation apps, which
    /// the read tests see as an app count of 2.
    /// </summary>
    public List<BaseApp> Store { get; } = new();
    public OaxMcpServer Server { get; private set; } = null!;
    public McpClient Client { get; private set; } = null!;
    public AppNodeHandler Calc { get; private set; } = null!;
    public AppNodeHandler Sum { get; private set; } = null!;
    public GroupNodeHandler Group { get; private set; } = null!;

    /// <summary>What the client answers to an approval; the questions it was asked are kept.</summary>
    public bool Accept { get; set; } = true;
    /// <summary>
    /// Filled by the elicitation handler with approval questions only; pin questions return before
    /// they are recorded.
    /// </summary>
    public List<string> Asked { get; } = new();

    /// <summary>
    /// Assigns a property through its setter by reflection, even when the setter is non-public. An
    /// unknown property name or a missing setter ends in a NullReferenceException.
    /// </summary>
    private static void Set(object target, string property, object value) =>
        target.GetType().GetProperty(property, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)!
            .GetSetMethod(true)!.Invoke(target, [value]);

    public async Task InitializeAsync()
    {
        Directory.CreateDirectory(Dir);
        // The language texts are set up before the Application is created; the tests later read
        // localized messages from LanguageHandler.AllText.
        Application.EnsureDefaultLanguageHandler();
        Application = new Application();
        var system = new OAAppFrame.Settings.SystemSettings();
        // The MCP paths point into Dir, so the server writes its instance file under "mcp" and
        // reads the docs that WriteDocs puts into "concepts" and "appdocs".
        system.Mcp.McpInstanceDir = Path.Combine(Dir, "mcp");
        system.Mcp.ConceptDocsDir = Path.Combine(Dir, "concepts");
        system.Mcp.AppDocsDir = Path.Combine(Dir, "appdocs");
        system.Mcp.EnableMcpFirstCallBriefing = false;
        system.TestDataDir = Path.Combine(Dir, "testdata");
        Set(Application, nameof(Application.SystemSettings), system);
        Set(Application, nameof(Application.UserSettings), new OAAppFrame.Settings.UserSettings());
        // csv must be on the extension list for orders.csv to appear in the pool, where the read
        // tests expect name "orders" and type "csv".
        Application.ResourcePoolExtWhiteList.Add("csv");
        var pool = new ResourcePoolHandler();
        Directory.CreateDirectory(system.TestDataDir);
        File.WriteAllText(Path.Combine(system.TestDataDir, "orders.csv"), "a;b\n1;2\n");
        pool.AddRootDirectory(system.TestDataDir);
        Set(Application, nameof(Application.PoolHandler), pool);
        WriteDocs();

        // Project has no public parameterless constructor in use here, so Activator calls the
        // non-public one.
        Project = (Project)Activator.CreateInstance(typeof(Project), nonPublic: true)!;
        Set(Project, nameof(Project.Application), Application);
        var db = new ApplicationLogic.DatabaseWrapper.DatabaseWrapper();
        db.CreateDatabase("test", Path.Combine(Dir, "db"));
        Set(Project, nameof(Project.Database), db);
        // The read tests expect the project title "Sales", which matches this file's name.
        Project.ProjectSaveFilePath = Path.Combine(Dir, "Sales.oapx");

        var calc = new CalculationApp("Calc", null!, null!, "computes", SourceCodeLanguage.CSharp, BaseApp.Categories.Calculation, null!, Project)
        { GlobalID = CalcId };
        // Only Calc has a parameter; the read and edit tests address it as "cutoff".
        calc.ParameterSignatures.Add(new DateParameterSignature { Name = "cutoff" });
        var sum = new CalculationApp("Sum", null!, null!, "adds up", SourceCodeLanguage.CSharp, BaseApp.Categories.Calculation, null!, Project)
        { GlobalID = SumId };
        Store.AddRange([calc, sum]);

        // Tree layout: root → Data (Group) → Calc, and root → Sum. Each app node is attached to
        // its parent and then registered.
        Group = new GroupNodeHandler(Project) { DisplayName = "Data" };
        Project.RootNode.AddChild(Group);
        Calc = AppNodeHandler.Create(calc, Project);
        Group.AddChild(Calc);
        Calc.RegisterNode();
        Calc.App.GetParameterSignature("cutoff").AssignValue(new DateTime(2026, 1, 31));
        Sum = AppNodeHandler.Create(sum, Project);
        Project.RootNode.AddChild(Sum);
        Sum.RegisterNode();

        // T1 gets two rows: Amount 10 and 32, Name "a" and "bb". Finish ends the insert before the
        // table is used as a result.
        var inserter = db.CreateTable("T1").GetDynamicInserter(false);
        inserter.SetHeader("Amount", "Name");
        inserter.InsertRecord(10m, "a");
        inserter.InsertRecord(32m, "bb");
        inserter.Finish();
        // Registering T1 as Calc's result Out and marking Calc Executed lets the column and
        // statistics tools read it as a step that has run.
        Calc.App.CreateTableResult("Out", new TableReferenceDataObject("T1"), null!, null!, null!);
        Calc.App.ExecutionStatus = BaseApp.Status.Executed;

        // The policy is built from every OaxDataClass value, so this server serves all data
        // classes.
        Server = OaxMcpServer.Start(Application, Project, NullMcpLog.Instance, () => Store,
            new OaxEgressPolicy(Enum.GetValues<OaxDataClass>()));
        // The main client answers elicitations, so it can pair by pin and approve changes.
        Client = await ConnectAsync(elicitation: true);
    }

    private void WriteDocs()
    {
        var concepts = Directory.CreateDirectory(Path.Combine(Dir, "concepts")).FullName;
        File.WriteAllText(Path.Combine(concepts, "overview.md"), "# Overview\n\nWhat openAnalyzerX is.\n\n## The tree {#tree}\nSteps.\n");
        File.WriteAllText(Path.Combine(concepts, "parameter.md"), "# Parameters\n\nHow steps take values.\n\n## Types\n");
        var appDocs = Directory.CreateDirectory(Path.Combine(Dir, "appdocs")).FullName;
        File.WriteAllText(Path.Combine(appDocs, CalcId + ".md"),
            "@OAXName Calc\n@OAXRole computes a column\n@OAXAppVersion 1.0\n@OAXRowEffect one\n\n# Calc\nComputes one column per row.\n");
        File.WriteAllText(Path.Combine(appDocs, "_format.md"), "@DocVersion 3\n@note Word it plainly.\n@examples only examples\n");
    }

    /// <summary>
    /// Opens a further client to this fixture's server, or to the server whose host:port endpoint
    /// is given. Only the part after the ':' is parsed as the port, and the connection always goes
    /// to loopback.
    /// </summary>
    public async Task<McpClient> ConnectAsync(bool elicitation, string? endpoint = null)
    {
        var tcp = new TcpClient();
        var port = int.Parse((endpoint ?? Server.Endpoint).Split(':')[1]);
        await tcp.ConnectAsync(IPAddress.Loopback, port).WaitAsync(Bound);
        var stream = tcp.GetStream();
        var handlers = new McpClientHandlers();
        // Without elicitation the client registers no handler, so the server cannot ask it
        // anything, and it must pair through the pairing tool.
        if (elicitation)
        {
            handlers.ElicitationHandler = (request, _) =>
            {
                // A question whose schema has a "pin" property is answered at once with the
                // server's pin, and is neither recorded nor subject to Accept.
                if (request!.RequestedSchema?.Properties?.ContainsKey("pin") == true)
                {
                    return ValueTask.FromResult(new ElicitResult
                    {
                        Action = "accept",
                        Content = new Dictionary<string, JsonElement> { ["pin"] = JsonSerializer.SerializeToElement(Server.Pin) },
                    });
                }

                // Additions to the shared list are serialized by locking it.
                lock (Asked)
                    Asked.Add(request.Message);
                return ValueTask.FromResult(new ElicitResult { Action = Accept ? "accept" : "decline" });
            };
        }

        // Bounds the client's creation, including its initial handshake, by Bound; the source is
        // disposed when the method returns.
        using var cts = new CancellationTokenSource(Bound);
        // The one network stream serves as both the input and the output of the transport.
        return await McpClient.CreateAsync(new StreamClientTransport(stream, stream),
            new McpClientOptions { Handlers = handlers }, cancellationToken: cts.Token);
    }

    /// <summary>Calls a tool of the main client: whether it failed, and its answer as JSON.</summary>
    public Task<(bool Failed, JsonElement Answer)> CallAsync(string tool, object? arguments = null) => CallAsync(Client, tool, arguments);

    /// <summary>
    /// The JSON round trip turns an anonymous object into a name-to-value map; System.Text.Json
    /// gives each value back as a JsonElement. Null arguments become an empty map.
    /// </summary>
    public static async Task<(bool Failed, JsonElement Answer)> CallAsync(McpClient client, string tool, object? arguments = null)
    {
        var args = arguments == null
            ? new Dictionary<string, object?>()
            : JsonSerializer.Deserialize<Dictionary<string, object?>>(JsonSerializer.Serialize(arguments))!;
        CallToolResult result = await client.CallToolAsync(tool, args).AsTask().WaitAsync(Bound);
        // The answer is taken from the first content block, which must be text; any other block
        // type makes the cast throw.
        string text = ((TextContentBlock)result.Content[0]).Text;
        JsonElement answer;
        try
        {
            // Clone detaches the element from the parsed document, so the answer can be kept after
            // this method returns.
            answer = JsonDocument.Parse(text).RootElement.Clone();
        }
        catch (JsonException)
        {
            // Text that is not JSON, such as a plain refusal message, becomes a JSON string
            // element, so callers always get a JsonElement.
            answer = JsonSerializer.SerializeToElement(text);
        }

        // An IsError that is null counts as success.
        return (result.IsError == true, answer);
    }

    /// <summary>The short id the tools give a node.</summary>
    public string IdOf(BaseNodeHandler node) =>
        Server.Context.BuildFromProjectAsync(access => TelraDor.Providers.OaxProjectTreeBuilder.ShortIdOf(access.Ids, node).ToString()!,
            CancellationToken.None).Result;

    public async Task DisposeAsync()
    {
        // The client is closed before the server. The database is closed before the directory
        // holding its files is deleted, and cleanup errors are swallowed so teardown cannot fail
        // the class.
        await Client.DisposeAsync();
        await Server.DisposeAsync();
        try
        {
            Project.Database.Close();
            Directory.Delete(Dir, true);
        }
        catch
        {
        }
    }
}

/// <summary>Lists what the server offers, for the other test classes to lean on.</summary>
public sealed class McpServerFixtureTests(McpServerFixture fixture) : IClassFixture<McpServerFixture>
{
    [Fact]
    public async Task The_server_offers_the_tools_of_every_served_class_but_not_the_app_source_tools()
    {
        // Tool names only; the listing is bounded like every other call.
        var tools = (await fixture.Client.ListToolsAsync().AsTask().WaitAsync(McpServerFixture.Bound)).Select(t => t.Name).ToList();

        // With every data class served, the project and pairing tools are listed, while the
        // app-source tools are not.
        Assert.Contains("oax_get_project_overview", tools);
        Assert.Contains("oax_pair_session", tools);
        Assert.DoesNotContain("oax_get_app_source", tools);
        Assert.DoesNotContain("oax_list_custom_apps", tools);
        Assert.DoesNotContain("oax_mark_custom_app", tools);

        // The instance file names the endpoint; the limits follow the settings.
        string descriptor = File.ReadAllText(Assert.Single(Directory.GetFiles(Path.Combine(fixture.Dir, "mcp"), "*.mcpinstance.json")));
        Assert.Contains(fixture.Server.Endpoint, descriptor);
        // LimitsFrom maps the MCP settings: at most two sessions, and a keep-alive ping interval
        // of 0 turns keep-alive off.
        var settings = new OAAppFrame.Settings.McpSettings { McpMaxSessions = 2, McpKeepAlivePingSeconds = 0 };
        var limits = OaxMcpServer.LimitsFrom(settings);
        Assert.Equal(2, limits.MaxSessions);
        Assert.False(limits.KeepAliveEnabled);
    }
}
