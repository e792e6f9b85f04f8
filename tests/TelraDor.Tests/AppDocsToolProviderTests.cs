using System.Reflection;
using System.Text.Json;
using ApplicationLogic.Apps;
using dorvitec.SylaNo.Logging;
using dorvitec.SylaNo.Tools;
using TelraDor.Host;
using TelraDor.Providers;

namespace TelraDor.Tests;

// oax_list_app_profiles, oax_explain_app, oax_explain_doc_format: called through the tool registry
// over a documentation folder written here, so the answers are the JSON a client reads.
public sealed class AppDocsToolProviderTests : IDisposable
{
    // Only the members the registry and the three tools touch; anything else fails the test.
    public class FakeContext : DispatchProxy
    {
        public OaxAppDocLibrary? Library;
        public IReadOnlyList<BaseApp> Apps = [];
        public readonly OaxIdHashHandler Ids = new();

        protected override object? Invoke(MethodInfo? method, object?[]? args) => method!.Name switch
        {
            "GetAppDocLibrary" => Library,
            "get_IdHashes" => Ids,
            "GetAppStoreSnapshotAsync" => Snapshot(),
            "GetConsentState" => null,
            "IsSessionUnlocked" => true,
            "IsBusy" => false,
            _ => throw new NotSupportedException(method.Name),
        };

        private Task<IReadOnlyList<BaseApp>> Snapshot()
        {
            Ids.SetApps(Apps.Select(app => app.GlobalID));
            return Task.FromResult(Apps);
        }
    }

    private sealed class App : CalculationApp { }

    private const string Filter = "f1a0c2d4-filter";
    private const string Sort = "5b7e9a11-sort";
    private const string Installed = "c3d2e1f0-undocumented";

    private readonly string _dir = Directory.CreateTempSubdirectory("oax-appdocs-").FullName;
    private readonly IOaxMcpContext _context = DispatchProxy.Create<IOaxMcpContext, FakeContext>();
    private readonly OaxToolRegistry _registry;

    public AppDocsToolProviderTests()
    {
        File.WriteAllText(Path.Combine(_dir, "_format.md"),
            "# Format\n@DocVersion 3\n@note Words as the user sees them on screen.\n@examples Illustrations only, never a list to match against.\n");
        File.WriteAllText(Path.Combine(_dir, Filter + ".md"),
            "@OAXName FilterRows\n@OAXRole Keeps the rows that meet a condition.\n@OAXAppVersion 2.0\n@OAXRowEffect zero_or_one\n"
            + "@OAXScope row\n@OAXConsumes ResultTable\n@OAXProduces ResultTable:Filtered\n\n# Filter rows\nNeutral text.\n");
        File.WriteAllText(Path.Combine(_dir, Filter + ".de.md"), "@OAXAppVersion 2.0\n\n# Zeilen filtern\nDeutscher Text.\n");
        File.WriteAllText(Path.Combine(_dir, Sort + ".md"), "@OAXName SortRows\n@OAXRole Orders the rows.\n@OAXOrderDependent true\n\n# Sort\n");

        var fake = (FakeContext)(object)_context;
        fake.Library = OaxMcpDocLibraries.LoadAppDocs(_dir);
        var filterApp = new App { GlobalID = Filter, MajorVersion = 2, MinorVersion = 1 };
        filterApp.Keywords.Add("Bedingung");
        fake.Apps = [filterApp, new App { GlobalID = Installed, MajorVersion = 1 }];
        _registry = new OaxToolRegistry(_context, OaxEgressPolicy.Parse("AppDocs", out _), NullMcpLog.Instance,
            [new AppDocsToolProvider(_context)]);
    }

    public void Dispose() => Directory.Delete(_dir, true);

    private McpToolResult Call(string tool, string arguments = "{}")
    {
        var definition = _registry.GetTools().Single(t => t.Name == tool);
        var call = new McpToolCallContext
        {
            SessionId = "s1",
            CorrelationId = "c1",
            Arguments = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(arguments)!,
        };
        return definition.Handler(call, CancellationToken.None).GetAwaiter().GetResult();
    }

    private JsonElement Ok(string tool, string arguments = "{}")
    {
        var result = Call(tool, arguments);
        Assert.False(result.IsError, result.Text);
        return JsonDocument.Parse(result.Text).RootElement;
    }

    // The short id a client holds: the one the profile list handed out.
    private string ShortId(string name) => Ok("oax_list_app_profiles").GetProperty("apps").EnumerateArray()
        .Single(app => app.GetProperty("name").GetString() == name).GetProperty("globalId").GetString()!;

    [Fact]
    public void The_profiles_list_every_documented_app_with_its_role_and_the_installed_keywords()
    {
        var list = Ok("oax_list_app_profiles");

        Assert.Equal("terms", list.GetProperty("view").GetString());
        Assert.Equal(2, list.GetProperty("total").GetInt32());
        Assert.Equal(3, list.GetProperty("docVersion").GetInt32());
        Assert.False(list.GetProperty("hasMore").GetBoolean());
        var filter = list.GetProperty("apps").EnumerateArray().Single(app => app.GetProperty("name").GetString() == "FilterRows");
        Assert.Equal(Filter, _context.IdHashes.ResolveAppOrThrow(filter.GetProperty("globalId").GetString()!));
        Assert.Equal("Keeps the rows that meet a condition.", filter.GetProperty("summary").GetString());
        Assert.Equal("Bedingung", Assert.Single(filter.GetProperty("keywords").EnumerateArray()).GetString());
    }

    [Fact]
    public void The_full_view_of_asked_ids_gives_the_effect_profile_and_names_the_ids_it_cannot_list()
    {
        var list = Ok("oax_list_app_profiles",
            $"{{\"view\":\"full\",\"globalIds\":[\"{ShortId("SortRows")}\",\"{Installed}\",\"a0000\"]}}");

        Assert.Equal(1, list.GetProperty("count").GetInt32());
        Assert.Equal([Installed, "a0000"], list.GetProperty("notListedGlobalIds").EnumerateArray().Select(id => id.GetString()));
        var sort = Assert.Single(list.GetProperty("profiles").EnumerateArray());
        Assert.Equal("SortRows", sort.GetProperty("name").GetString());
        Assert.True(sort.GetProperty("orderDependent").GetBoolean());
        // Documented but not installed: listed, with no keywords to give.
        Assert.Empty(sort.GetProperty("keywords").EnumerateArray());
    }

    [Fact]
    public void An_app_is_explained_in_the_asked_culture_falling_back_to_its_language_and_then_the_neutral_text()
    {
        var german = Ok("oax_explain_app", $"{{\"globalId\":\"{ShortId("FilterRows")}\",\"language\":\"de-DE\"}}");
        var french = Ok("oax_explain_app", $"{{\"globalId\":\"{Filter}\",\"language\":\"fr-FR\"}}");

        Assert.Contains("Deutscher Text.", german.GetProperty("markdown").GetString());
        Assert.Contains("Neutral text.", french.GetProperty("markdown").GetString());
        Assert.Equal("FilterRows", german.GetProperty("name").GetString());
        Assert.Equal("zero_or_one", german.GetProperty("profile").GetProperty("rowEffect").GetString());
        // Written for 2.0, installed is 2.1: not current, and the note says so.
        Assert.False(german.GetProperty("isCurrent").GetBoolean());
        Assert.Equal("2.0", german.GetProperty("docAppVersion").GetString());
        Assert.Equal("2.1", german.GetProperty("appVersion").GetString());
        Assert.Contains("2.0", german.GetProperty("versionNote").GetString());
    }

    [Fact]
    public void The_doc_format_is_explained_from_the_format_file()
    {
        var format = Ok("oax_explain_doc_format");

        Assert.Equal(3, format.GetProperty("docVersion").GetInt32());
        Assert.Equal("Words as the user sees them on screen.", format.GetProperty("note").GetString());
        Assert.Equal("Illustrations only, never a list to match against.", format.GetProperty("examplesAreNotACatalogue").GetString());
    }

    [Fact]
    public void An_unknown_app_id_is_an_invalid_argument_and_an_installed_app_without_documentation_is_unavailable()
    {
        var unknown = Call("oax_explain_app", "{\"globalId\":\"a0000\"}");
        var undocumented = Call("oax_explain_app", $"{{\"globalId\":\"{Installed}\"}}");

        Assert.True(unknown.IsError);
        Assert.Equal("invalidArgument", unknown.Code);
        Assert.Equal(OaxIdHashHandler.DescribeAppFailure(OaxIdFailure.Unknown),
            JsonDocument.Parse(unknown.Text).RootElement.GetProperty("message").GetString());
        Assert.Equal("unavailable", undocumented.Code);
    }

    [Fact]
    public void Without_a_documentation_library_every_tool_answers_unavailable()
    {
        ((FakeContext)(object)_context).Library = null;

        Assert.All(new[] { "oax_list_app_profiles", "oax_explain_doc_format" },
            tool => Assert.Equal("unavailable", Call(tool).Code));
        Assert.Equal("unavailable", Call("oax_explain_app", $"{{\"globalId\":\"{Filter}\"}}").Code);
    }
}
