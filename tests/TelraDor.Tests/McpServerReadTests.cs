/*
 * Tests pairing by pin, the read-only tools and the gate of the egress policy through the SDK
 * client. The fixture's main client pairs itself by answering the pin question. The pairing test
 * opens a second client that cannot be asked and must pair through the pairing tool. Two tests
 * start a server of their own: one over an app store loaded from a template folder, and one whose
 * policy serves only instance info and concept docs. Each test disposes its own server with await
 * using. Expected counts and texts come from the project, files and table the fixture built.
 */
using System.Text.Json;
using ApplicationLogic;
using ApplicationLogic.Apps;
using ApplicationLogic.Scripting.ScriptTemplates;
using dorvitec.SylaNo.Logging;
using ModelContextProtocol.Client;
using TelraDor.Host;

namespace TelraDor.Tests;

/// <summary>Pairing, the read tools and the gates, through the SDK client over 127.0.0.1.</summary>
public sealed class McpServerReadTests(McpServerFixture fixture) : IClassFixture<McpServerFixture>
{
    /// <summary>
    /// For a JSON string this gives the bare string, otherwise the raw JSON text.
    /// </summary>
    private static string Text(JsonElement answer) => answer.ToString();

    [Fact]
    public async Task A_client_that_cannot_be_asked_is_refused_until_it_pairs_with_the_pin()
    {
        // A fresh pin is made before the plain client connects, and again in the finally even when
        // an assertion fails.
        fixture.Server.Context.Pins.Regenerate();
        // Without an elicitation handler the server cannot ask this client for the pin, so project
        // tools refuse it with "pairingRequired" until it pairs.
        await using McpClient plain = await fixture.ConnectAsync(elicitation: false);
        try
        {
            var before = await McpServerFixture.CallAsync(plain, "oax_get_project_overview");
            Assert.True(before.Failed);
            Assert.Contains("pairingRequired", Text(before.Answer));

            // Instance info still answers an unpaired client, but it reports pairing as "required"
            // and carries no string project title.
            var info = await McpServerFixture.CallAsync(plain, "oax_get_instance_info");
            Assert.Equal("required", info.Answer.GetProperty("pairing").GetString());
            // The check passes when projectTitle is absent or holds something other than a string,
            // such as null.
            Assert.False(info.Answer.TryGetProperty("projectTitle", out var hidden) && hidden.ValueKind == JsonValueKind.String);

            // Picks a five-digit pin that differs from the real one: "00000", or "11111" when the
            // real pin is "00000".
            string wrong = fixture.Server.Pin == "00000" ? "11111" : "00000";
            var refused = await McpServerFixture.CallAsync(plain, "oax_pair_session", new { pin = wrong });
            Assert.Equal("wrongPin", refused.Answer.GetProperty("status").GetString());

            var paired = await McpServerFixture.CallAsync(plain, "oax_pair_session", new { pin = fixture.Server.Pin });
            Assert.Equal("paired", paired.Answer.GetProperty("status").GetString());
            var after = await McpServerFixture.CallAsync(plain, "oax_get_project_overview");
            Assert.False(after.Failed, Text(after.Answer));
        }
        finally
        {
            fixture.Server.Context.Pins.Regenerate();
        }
    }

    [Fact]
    public async Task The_client_that_can_be_asked_is_paired_by_the_server_and_reads_the_instance()
    {
        // The first call pairs the main client through its pin elicitation, so the overview is
        // served.
        var overview = await fixture.CallAsync("oax_get_project_overview");
        Assert.False(overview.Failed, Text(overview.Answer));
        Assert.Contains("Calc", Text(overview.Answer));

        var info = await fixture.CallAsync("oax_get_instance_info");
        Assert.Equal("paired", info.Answer.GetProperty("pairing").GetString());
        // The title matches the fixture's save file name, the count matches the two apps in the
        // store, and structure access is "released" because the policy serves every class.
        Assert.Equal("Sales", info.Answer.GetProperty("projectTitle").GetString());
        Assert.Equal(2, info.Answer.GetProperty("appCount").GetInt32());
        Assert.Equal("released", info.Answer.GetProperty("structureAccess").GetString());

        // With a wait of 0 the call does not wait, and with nothing running the activity is
        // "none".
        var activity = await fixture.CallAsync("oax_get_instance_activity", new { waitSeconds = 0 });
        Assert.Equal("none", activity.Answer.GetProperty("activity").GetString());
    }

    [Fact]
    public async Task The_app_store_is_listed_searched_and_one_app_described()
    {
        var catalogue = await fixture.CallAsync("oax_get_catalogue");
        Assert.False(catalogue.Failed, Text(catalogue.Answer));
        Assert.Contains("Sum", Text(catalogue.Answer));

        var found = await fixture.CallAsync("oax_find_apps", new { query = "Sum" });
        Assert.False(found.Failed, Text(found.Answer));
        Assert.Contains("Sum", Text(found.Answer));

        // The app is looked up by its global id, and its description lists Calc's parameter.
        var app = await fixture.CallAsync("oax_get_app", new { globalId = McpServerFixture.CalcId });
        Assert.False(app.Failed, Text(app.Answer));
        Assert.Contains("cutoff", Text(app.Answer));
    }

    [Fact]
    public async Task The_app_store_of_the_start_is_read_from_the_template_folder_and_unlicensed_here()
    {
        // These settings are changed on the Application shared by this class's fixture and stay
        // changed for the later tests. ProgramTemplateDir names a folder that is never created.
        var settings = fixture.Application.SystemSettings;
        settings.TemplateDir = Directory.CreateDirectory(Path.Combine(fixture.Dir, "apps")).FullName;
        settings.ProgramTemplateDir = Path.Combine(fixture.Dir, "no_apps");
        var app = new CalculationApp("Stored", null!, null!, "read from a file", SourceCodeLanguage.CSharp, BaseApp.Categories.Calculation, null!, fixture.Project)
        { GlobalID = "stored_3d9b5f40-0000-4000-8000-000000000003" };
        // A valid template: the app is serialized to XML with the application's extra types, under
        // the template file extension.
        File.WriteAllText(Path.Combine(settings.TemplateDir, "stored" + Application.TemplateFileExtension),
            OAAppFrame.Common.XMLFunctions.ObjectToString(app, Application.EXTRA_TYPES));
        // Truncated XML. The single app in the catalogue below shows that loading skips this file
        // and keeps the valid one.
        File.WriteAllText(Path.Combine(settings.TemplateDir, "broken" + Application.TemplateFileExtension), "<CalculationApp><Name>");

        var loaded = OaxMcpServer.LoadAppStore(fixture.Application, NullMcpLog.Instance);
        // A separate server over the loaded store; the fixture's own server and store are not
        // touched.
        await using var server = OaxMcpServer.Start(fixture.Application, fixture.Project, NullMcpLog.Instance, () => loaded,
            new OaxEgressPolicy(Enum.GetValues<OaxDataClass>()));
        await using var client = await fixture.ConnectAsync(elicitation: true, server.Endpoint);

        var all = (await McpServerFixture.CallAsync(client, "oax_get_catalogue")).Answer.GetProperty("apps");
        Assert.Equal("Stored", Assert.Single(all.EnumerateArray()).GetProperty("name").GetString());
        // No template licence is loaded, so the one app is unlicensed. It is listed when the
        // argument is left out and dropped when includeUnlicensed is false.
        Assert.False(all[0].GetProperty("licensed").GetBoolean());
        var licensed = await McpServerFixture.CallAsync(client, "oax_get_catalogue", new { includeUnlicensed = false });
        Assert.Equal(0, licensed.Answer.GetProperty("apps").GetArrayLength());
    }

    [Fact]
    public async Task The_concept_and_app_documentation_come_from_their_folders()
    {
        // The concept list carries parameter.md's intro line and the "tree" anchor taken from the
        // {#tree} heading in overview.md.
        var concepts = await fixture.CallAsync("oax_list_concepts");
        Assert.False(concepts.Failed, Text(concepts.Answer));
        Assert.Contains("How steps take values.", Text(concepts.Answer));
        Assert.Contains("tree", Text(concepts.Answer));
        var overview = await fixture.CallAsync("oax_explain_concept", new { topic = "overview" });
        Assert.Contains("What openAnalyzerX is.", Text(overview.Answer));
        // No concept file has this name, so the tool fails.
        var missing = await fixture.CallAsync("oax_explain_concept", new { topic = "ergebnisse" });
        Assert.True(missing.Failed);

        // App profiles come from the @OAX lines of the app doc file named after Calc's global id.
        var profiles = await fixture.CallAsync("oax_list_app_profiles");
        Assert.False(profiles.Failed, Text(profiles.Answer));
        Assert.Contains("computes a column", Text(profiles.Answer));
        var explained = await fixture.CallAsync("oax_explain_app", new { globalId = McpServerFixture.CalcId });
        Assert.Contains("Computes one column per row.", Text(explained.Answer));
        var format = await fixture.CallAsync("oax_explain_doc_format");
        // The version is the @DocVersion line of _format.md.
        Assert.Equal(3, format.Answer.GetProperty("docVersion").GetInt32());
    }

    [Fact]
    public async Task The_project_is_read_node_by_node()
    {
        string calc = fixture.IdOf(fixture.Calc);
        var tree = await fixture.CallAsync("oax_get_project_tree");
        Assert.False(tree.Failed, Text(tree.Answer));
        Assert.Contains(calc, Text(tree.Answer));

        var node = await fixture.CallAsync("oax_get_project_node", new { localId = calc });
        Assert.False(node.Failed, Text(node.Answer));
        Assert.Contains("cutoff", Text(node.Answer));

        var columns = await fixture.CallAsync("oax_get_column_names", new { localId = calc, resultName = "Out" });
        Assert.False(columns.Failed, Text(columns.Answer));
        Assert.Contains("Amount", Text(columns.Answer));

        // The full value of cutoff includes the year of the date the fixture assigned.
        var full = await fixture.CallAsync("oax_get_full_value", new { localId = calc, parameterName = "cutoff" });
        Assert.False(full.Failed, Text(full.Answer));
        Assert.Contains("2026", Text(full.Answer));

        var preview = await fixture.CallAsync("oax_get_execution_preview", new { localId = calc });
        Assert.False(preview.Failed, Text(preview.Answer));

        var localization = await fixture.CallAsync("oax_get_app_localization", new { localId = calc });
        Assert.False(localization.Failed, Text(localization.Answer));

        // Nothing was selected here yet (oax_show_node selects; see the edit tests).
        var selected = await fixture.CallAsync("oax_get_selected_node");
        Assert.Contains("No node is selected", Text(selected.Answer));

        var pool = await fixture.CallAsync("oax_list_resource_pool");
        Assert.False(pool.Failed, Text(pool.Answer));
        // orders.csv from the pool's test-data folder is listed by base name, with its extension
        // as type.
        Assert.Contains("\"name\":\"orders\",\"type\":\"csv\"", Text(pool.Answer));
    }

    [Fact]
    public async Task A_tool_of_a_class_the_policy_does_not_serve_is_neither_offered_nor_answered()
    {
        // Serves only InstanceInfo and ConceptDocs, on its own endpoint.
        await using var narrow = OaxMcpServer.Start(fixture.Application, fixture.Project, NullMcpLog.Instance, () => fixture.Store,
            new OaxEgressPolicy([OaxDataClass.InstanceInfo, OaxDataClass.ConceptDocs]));
        // The main client, still on the fully served fixture server, sees more than 20 tools.
        var tools = (await fixture.Client.ListToolsAsync()).Count;
        Assert.True(tools > 20);

        await using (var client = await fixture.ConnectAsync(elicitation: true, narrow.Endpoint))
        {
            var listed = (await client.ListToolsAsync()).Select(t => t.Name).ToList();
            Assert.DoesNotContain("oax_get_project_overview", listed);
            // An unserved tool is not listed, and calling it raises McpProtocolException ("Unknown
            // tool") rather than returning an error result; CallAsync does not catch it.
            var refused = await Assert.ThrowsAsync<ModelContextProtocol.McpProtocolException>(
                () => McpServerFixture.CallAsync(client, "oax_get_project_overview"));
            Assert.Contains("Unknown tool", refused.Message);
        }

        // The registry of the narrow server is read directly and offers the same reduced set.
        var registry = narrow.Registry;
        var offered = registry.GetTools().Select(t => t.Name).ToList();
        Assert.Contains("oax_list_concepts", offered);
        Assert.DoesNotContain("oax_get_project_overview", offered);
        // For a class the policy does not serve, the consent state is "notConfigured", and
        // instance info reports structure access the same way.
        Assert.Equal("notConfigured", narrow.Context.GetConsentState(OaxDataClass.ProjectStructure).State);
        var info = await narrow.Context.GetInstanceInfoAsync(CancellationToken.None);
        Assert.Equal("notConfigured", info.StructureAccess);
        // Nothing behind the pin is served there, so there is no pin to ask for.
        Assert.Equal("notRequired", narrow.Context.DescribePairingState("s1"));
    }
}
