/*
 * Exercises the server's edit, display, statistics, run and auto-approve tools through the
 * fixture's MCP client. For each change it checks that a declined elicitation leaves the project
 * as it was and an accepted one applies it. All tests in the class share one McpServerFixture, so
 * a rename, move, insert or parameter change made in one test stays visible to the others. Tests
 * that depend on earlier state restore it first, as the statistics test does with Calc's result.
 * Outcomes are checked against the project objects themselves as well as against each tool's JSON
 * answer.
 */
using System.Text.Json;
using ApplicationLogic.Tree;

namespace TelraDor.Tests;

/// <summary>
/// The edit and run tools through the SDK client; every change is asked of the user by
/// elicitation, made when the client accepts and refused when it declines.
/// </summary>
public sealed class McpServerEditTests(McpServerFixture fixture) : IClassFixture<McpServerFixture>
{
    /// <summary>
    /// For a JSON string the element's ToString gives the bare string, and for objects and arrays
    /// it gives the raw JSON text, so Contains checks and assertion messages can use either kind of
    /// answer.
    /// </summary>
    private static string Text(JsonElement answer) => answer.ToString();

    /// <summary>
    /// Makes one tool call while the fixture's client declines every approval question. The finally
    /// puts Accept back to true even when the call throws, so later calls in this class are
    /// approved again. Pin questions are still accepted, because the fixture's handler answers them
    /// before it looks at Accept.
    /// </summary>
    private async Task<(bool Failed, JsonElement Answer)> Declined(string tool, object arguments)
    {
        fixture.Accept = false;
        try
        {
            return await fixture.CallAsync(tool, arguments);
        }
        finally
        {
            fixture.Accept = true;
        }
    }

    /// <summary>
    /// CountNodes on the root gives the size of the whole tree, so an unchanged count shows a
    /// declined insert added nothing anywhere.
    /// </summary>
    private static int Count(ApplicationLogic.Project project) => project.RootNode.CountNodes();

    [Fact]
    public async Task Inserting_an_app_or_a_branch_is_done_after_the_user_approves_and_not_when_they_decline()
    {
        string sum = fixture.IdOf(fixture.Sum);
        // Read before the declined call, so the equality check below proves the refusal inserted
        // no node.
        int before = Count(fixture.Project);

        var declined = await Declined("oax_insert_app_node", new { appId = McpServerFixture.CalcId, parentNodeId = sum });
        Assert.True(declined.Failed);
        // A refused tool call comes back as an error result whose text mentions the decline.
        Assert.Contains("declined", Text(declined.Answer));
        Assert.Equal(before, Count(fixture.Project));

        // The displayName is given here so the new child can be found by name among Sum's
        // children.
        var inserted = await fixture.CallAsync("oax_insert_app_node", new { appId = McpServerFixture.CalcId, parentNodeId = sum, displayName = "Second calc" });
        Assert.False(inserted.Failed, Text(inserted.Answer));
        Assert.Contains(fixture.Sum.Children, child => child.DisplayName == "Second calc");
        // The approval question quotes the parent's display name between „ and “, so it names Sum
        // as the place of the insert.
        Assert.Contains(fixture.Asked, question => question.Contains("„Sum“"));

        var branch = await fixture.CallAsync("oax_insert_app_branch", new
        {
            parentNodeId = sum,
            root = new { groupName = "Prepared", children = new object[] { new { appId = McpServerFixture.SumId, displayName = "Total" } } },
        });
        Assert.False(branch.Failed, Text(branch.Answer));
        // Single demands exactly one group child under Sum, the one this branch created; the
        // earlier insert added an app node, not a group.
        var group = Assert.Single(fixture.Sum.Children.OfType<GroupNodeHandler>());
        Assert.Equal("Total", Assert.Single(group.Children).DisplayName);
        // The branch's app node is also entered into the project's AppNodes map, not only attached
        // to the tree.
        Assert.True(fixture.Project.AppNodes.Values.Any(node => node.DisplayName == "Total"));
    }

    [Fact]
    public async Task Parameters_names_places_and_copies_change_as_asked()
    {
        string calc = fixture.IdOf(fixture.Calc);
        // The declined call carries the same assignment as the approved one below, so only the
        // user's answer decides the outcome.
        var refused = await Declined("oax_set_parameters", new { nodeId = calc, assignments = new[] { new { parameter = "cutoff", value = "2026-02-28" } } });
        Assert.True(refused.Failed);
        var set = await fixture.CallAsync("oax_set_parameters", new { nodeId = calc, assignments = new[] { new { parameter = "cutoff", value = "2026-02-28" } } });
        Assert.False(set.Failed, Text(set.Answer));
        // The tool turns the text value into a DateTime for the date parameter, and the check
        // reads it back from Calc's parameter signature.
        Assert.Equal(new DateTime(2026, 2, 28), fixture.Calc.App.GetParameterSignature("cutoff").GetAssignedDataObject().Value);

        var renamed = await fixture.CallAsync("oax_rename_node", new { nodeId = calc, newName = "Margin" });
        Assert.False(renamed.Failed, Text(renamed.Answer));
        Assert.Equal("Margin", fixture.Calc.DisplayName);
        // The rename question quotes the new name between „ and “.
        Assert.Contains(fixture.Asked, question => question.Contains("„Margin“"));

        string sum = fixture.IdOf(fixture.Sum);
        // With position "inside", Group would become Sum's parent; after the decline Sum stays
        // directly under the root, where the fixture placed it.
        var notMoved = await Declined("oax_move_node", new { nodeId = sum, targetId = fixture.IdOf(fixture.Group), position = "inside" });
        Assert.True(notMoved.Failed);
        Assert.Same(fixture.Project.RootNode, fixture.Sum.ParentHandler);
        var moved = await fixture.CallAsync("oax_move_node", new { nodeId = sum, targetId = fixture.IdOf(fixture.Group), position = "inside" });
        Assert.False(moved.Failed, Text(moved.Answer));
        Assert.Same(fixture.Group, fixture.Sum.ParentHandler);

        // Counted before the copy, so plus one shows exactly one app node was added.
        int apps = fixture.Project.AppNodes.Count;
        var copied = await fixture.CallAsync("oax_copy_node", new { nodeId = fixture.IdOf(fixture.Calc), targetId = fixture.IdOf(fixture.Group), position = "after" });
        Assert.False(copied.Failed, Text(copied.Answer));
        Assert.Equal(apps + 1, fixture.Project.AppNodes.Count);
        // The copy goes right after Group at root level. Sum was moved into Group just above, so
        // the copy is the last root child, and it carries Calc's new name.
        Assert.Equal("Margin", fixture.Project.RootNode.Children.Last().DisplayName);
    }

    [Fact]
    public async Task Showing_a_node_selects_it_for_the_next_question()
    {
        string calc = fixture.IdOf(fixture.Calc);
        // Showing a node also needs approval; the declined call fails.
        var declined = await Declined("oax_show_node", new { localId = calc });
        Assert.True(declined.Failed);
        var shown = await fixture.CallAsync("oax_show_node", new { localId = calc, includeSubtree = true });
        Assert.False(shown.Failed, Text(shown.Answer));
        // After Calc is shown, the selection tool reports Calc's short id, and Calc's parent Group
        // has been expanded.
        var selected = await fixture.CallAsync("oax_get_selected_node");
        Assert.False(selected.Failed, Text(selected.Answer));
        Assert.Contains(calc, Text(selected.Answer));
        Assert.True(fixture.Group.Expanded);
    }

    [Fact]
    public async Task Column_statistics_are_computed_after_approval_and_a_run_is_refused_by_the_licence()
    {
        // Another test's parameter change discards the node's results: it gets them back here.
        fixture.Calc.App.CreateTableResult("Out", new ApplicationLogic.DataObjects.TableReferenceDataObject("T1"), null!, null!, null!);
        // The Executed status together with the recreated Out result makes the statistics tool
        // treat Calc as run.
        fixture.Calc.App.ExecutionStatus = ApplicationLogic.Apps.BaseApp.Status.Executed;
        string calc = fixture.IdOf(fixture.Calc);
        var declined = await Declined("oax_get_column_statistics", new { localId = calc, resultName = "Out", columns = new[] { "Amount" } });
        Assert.True(declined.Failed);
        Assert.Contains("The user declined", Text(declined.Answer));
        var statistics = await fixture.CallAsync("oax_get_column_statistics", new { localId = calc, resultName = "Out", columns = new[] { "Amount" } });
        Assert.False(statistics.Failed, Text(statistics.Answer));
        // The fixture's T1 table holds the Amount values 10 and 32, so the statistics for Amount
        // mention 32.
        Assert.Contains("32", Text(statistics.Answer));
        Assert.Contains(fixture.Asked, question => question.Contains("„Out“"));

        // No template licence is loaded here, so the app may not run: the step fails with the licence's warning.
        var run = await fixture.CallAsync("oax_execute_node", new { nodeId = fixture.IdOf(fixture.Sum), mode = "node", waitSeconds = 30 });
        Assert.False(run.Failed, Text(run.Answer));
        Assert.Equal(1, run.Answer.GetProperty("failed").GetInt32());
        Assert.Equal(ApplicationLogic.Apps.BaseApp.Status.Failed, fixture.Sum.App.ExecutionStatus);
        // Only the part of the localized warning before its first '{' placeholder is compared,
        // since that part does not depend on the values filled in.
        string notLicensed = ApplicationLogic.Application.LanguageHandler.AllText.Messages.Warnings.T1_ExecuteNotLicensed.Split('{')[0];
        // The ?. chain turns a result without a data object or value into null, which == true
        // rejects.
        Assert.Contains(fixture.Sum.App.Results, result => result.DataObject?.Value?.ToString()?.Contains(notLicensed) == true);
    }

    [Fact]
    public async Task In_the_auto_approve_mode_a_package_of_steps_runs_unasked_and_the_next_asks_the_package_question()
    {
        var context = fixture.Server.Context;
        // A first call pairs the main client through the pin question, after which the pin
        // holder's session id is set.
        await fixture.CallAsync("oax_get_project_overview");
        string session = context.Pins.HolderSessionId!;
        // Turns on auto-approve for the holder's session with a package of 2; SwitchOn returns
        // true when the mode starts. The two calls below then run without a question.
        Assert.True(context.RunThrough.SwitchOn(session, context.Levels, 2));
        try
        {
            string calc = fixture.IdOf(fixture.Calc);
            // Snapshot of the question count, so the checks below count only the questions this
            // test causes.
            int asked = fixture.Asked.Count;
            Assert.False((await fixture.CallAsync("oax_show_node", new { localId = calc })).Failed);
            Assert.False((await fixture.CallAsync("oax_show_node", new { localId = calc })).Failed);
            Assert.Equal(asked, fixture.Asked.Count);

            // The package is used up: the third step puts the package question.
            Assert.False((await fixture.CallAsync("oax_show_node", new { localId = calc })).Failed);
            // Exactly one question is put for the third call, and it is the package question,
            // matched by the prefix before its first placeholder.
            Assert.Equal(asked + 1, fixture.Asked.Count);
            Assert.StartsWith(ApplicationLogic.Application.LanguageHandler.AllText.Messages.Informations.T3_McpRunThroughPackageQuestion.Split('{')[0],
                fixture.Asked.Last());
            // The mode's own description counts Used as 1 at this point.
            Assert.Equal(1, context.RunThrough.Describe().Used);

            // Closing the open package reports "closed", and a second close in a row reports
            // "alreadyClosed".
            var closed = await fixture.CallAsync("oax_close_approval_package");
            Assert.Equal("closed", closed.Answer.GetProperty("status").GetString());
            var again = await fixture.CallAsync("oax_close_approval_package");
            Assert.Equal("alreadyClosed", again.Answer.GetProperty("status").GetString());
        }
        finally
        {
            // Ends the mode even when an assertion above fails, so the other tests in this class
            // do not run in auto-approve.
            context.RunThrough.End(OaxRunThroughEndReason.SwitchedOff);
        }

        // The end is told once, to the session that held the mode.
        var ended = await fixture.CallAsync("oax_close_approval_package");
        Assert.Equal("ended", ended.Answer.GetProperty("status").GetString());
    }

    [Fact]
    public async Task Closing_the_approval_package_outside_the_auto_approve_mode_changes_nothing()
    {
        // This test shares the fixture with the auto-approve test, but that test ends the mode and
        // then consumes the one-time "ended" notice itself. So this call sees "notInMode"
        // whichever test runs first.
        var closed = await fixture.CallAsync("oax_close_approval_package");
        Assert.False(closed.Failed, Text(closed.Answer));
        Assert.Equal("notInMode", closed.Answer.GetProperty("status").GetString());
    }
}
