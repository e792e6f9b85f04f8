/*
 * Tests the tools that set filters, column mappings and import mappings on column-mapping
 * parameters: each call is first declined, leaving the parameter as it was, then accepted. Each
 * test builds its own step. Pick adds a fresh node under Calc with a filter-capable parameter
 * "rows" and a sortable parameter "cols" that needs at least one column. The import test adds a
 * Load node at the root. Tests in this class share one fixture, so the first two recreate Calc's
 * Out result and Executed status before use. DeclinedAsync flips Accept for one call, as in the
 * edit tests.
 */
using System.Text.Json;
using ApplicationLogic.Apps;
using ApplicationLogic.DataObjects;
using ApplicationLogic.ParameterSignatures;
using ApplicationLogic.Scripting.ScriptTemplates;
using ApplicationLogic.Tree;

namespace TelraDor.Tests;

/// <summary>Filters and column mappings set through the SDK client after the user approves.</summary>
public sealed class McpServerMappingTests(McpServerFixture fixture) : IClassFixture<McpServerFixture>
{
    /// <summary>
    /// For a JSON string this gives the bare string, otherwise the raw JSON text, for Contains
    /// checks and assertion messages.
    /// </summary>
    private static string Text(JsonElement answer) => answer.ToString();

    /// <summary>A step below Calc that filters and picks columns of Calc's result.</summary>
    private AppNodeHandler Pick()
    {
        // Every call adds another node under Calc with this same GlobalID, so the tests keep the
        // returned handler and address it by its own short id.
        var app = new CalculationApp("Pick", null!, null!, "picks", SourceCodeLanguage.CSharp, BaseApp.Categories.Calculation, null!, fixture.Project)
        { GlobalID = "pick_4e0c6a51-0000-4000-8000-000000000004" };
        // "rows" can filter and has no minimum column count; "cols" can sort and needs at least
        // one column. Both allow up to 100 columns.
        app.ParameterSignatures.Add(new ColumnMappingParameterSignature { Name = "rows", CanFilter = true, MaxColumns = 100 });
        app.ParameterSignatures.Add(new ColumnMappingParameterSignature { Name = "cols", CanSort = true, MinColumns = 1, MaxColumns = 100 });
        var node = AppNodeHandler.Create(app, fixture.Project);
        // Being Calc's child places the node below Calc in the tree, so Calc's result can serve as
        // its source.
        fixture.Calc.AddChild(node);
        node.RegisterNode();
        return node;
    }

    [Fact]
    public async Task A_filter_and_a_column_mapping_are_set_when_approved()
    {
        // Calc has run: its table is among its results (and its properties, where the checks read it).
        fixture.Calc.App.CreateTableResult("Out", new TableReferenceDataObject("T1"), null!, null!, null!);
        fixture.Calc.App.Properties["Out"] = new TableReferenceDataObject("T1");
        fixture.Calc.App.ExecutionStatus = BaseApp.Status.Executed;
        var pick = Pick();
        // Short ids from the server's id map, as the tools expect them.
        string id = fixture.IdOf(pick), calc = fixture.IdOf(fixture.Calc);

        // The source is named by Calc's short id and result name; the criteria "Greater" is passed
        // as text, with a numeric value.
        var declined = await DeclinedAsync("oax_set_filter", new
        {
            nodeId = id, parameter = "rows", fromNode = calc, fromResult = "Out",
            conditions = new[] { new { column = "Amount", criteria = "Greater", value = 20 } },
        });
        Assert.True(declined.Failed);
        // Still unassigned after the decline, so the refusal wrote nothing.
        Assert.False(pick.App.GetParameterSignature("rows").IsAssigned);

        var filter = await fixture.CallAsync("oax_set_filter", new
        {
            nodeId = id, parameter = "rows", fromNode = calc, fromResult = "Out",
            conditions = new[] { new { column = "Amount", criteria = "Greater", value = 20 } },
        });
        Assert.False(filter.Failed, Text(filter.Answer));
        Assert.True(pick.App.GetParameterSignature("rows").IsAssigned);
        // the filter just set knows its table, so its conditions can be changed at once
        var more = await fixture.CallAsync("oax_set_filter_conditions", new
        {
            nodeId = id, parameter = "rows", add = new[] { new { column = "Name", criteria = "Equal", value = "bb" } },
        });
        Assert.False(more.Failed, Text(more.Answer));

        // One column sorted ascending, which meets the minimum of one column that "cols" requires.
        var columns = await fixture.CallAsync("oax_set_column_mapping", new
        {
            nodeId = id, parameter = "cols", fromNode = calc, fromResult = "Out",
            columns = new[] { new { column = "Name", sort = "Asc" } },
        });
        Assert.False(columns.Failed, Text(columns.Answer));
        Assert.True(pick.App.GetParameterSignature("cols").IsAssigned);
        // The approval questions quote the step's display name between „ and “.
        Assert.Contains(fixture.Asked, question => question.Contains("„Pick“"));
    }

    [Fact]
    public async Task The_conditions_of_a_stored_filter_are_changed_when_approved()
    {
        fixture.Calc.App.CreateTableResult("Out", new TableReferenceDataObject("T1"), null!, null!, null!);
        fixture.Calc.App.Properties["Out"] = new TableReferenceDataObject("T1");
        fixture.Calc.App.ExecutionStatus = BaseApp.Status.Executed;
        var pick = Pick();
        // The filter as the user's dialog stored it: on Calc's table, one condition.
        var rows = pick.App.GetParameterSignature("rows");
        // The stored filter is built as the dialog would: one column setting for Amount with a
        // decimal filter "greater than 20".
        var amount = new ApplicationLogic.DataObjects.ColumnMappingSettings.ColumnMappingSettings("Amount")
        {
            FilterSettings = new ApplicationLogic.DataObjects.ColumnMappingSettings.Filters.DecimalFilterSettings
            { Criteria = ApplicationLogic.DataObjects.ColumnMappingSettings.Filters.NumberFilterSettings.FilterCriteria.Greater, CompareValue = 20 },
        };
        // The data object refers to Calc's Out result by Calc's local id, names table T1, and
        // holds one lane with the one column.
        var stored = new ColumnMappingDataObject(fixture.Project, new ApplicationLogic.PropertyReference(fixture.Calc.LocalID, "Out"))
        { TableName = "T1", ColumnLanes = [[amount]] };
        // The filter is assigned directly rather than through a tool, so the tool below must
        // change an assignment it did not make.
        rows.AddAssignment(new ApplicationLogic.Assignments.ValueAssignment(stored, fixture.Project));
        var change = new { nodeId = fixture.IdOf(pick), parameter = "rows", add = new[] { new { column = "Name", criteria = "Equal", value = "bb" } } };

        // The change adds a Name condition and gives no source, so the tool must work from the
        // stored table.
        var declined = await DeclinedAsync("oax_set_filter_conditions", change);
        Assert.True(declined.Failed);
        // After the decline there is still exactly one column setting across all lanes.
        Assert.Single(stored.ColumnLanes.SelectMany(lane => lane));

        var changed = await fixture.CallAsync("oax_set_filter_conditions", change);
        Assert.False(changed.Failed, Text(changed.Answer));
        var now = (ColumnMappingDataObject)rows.GetAssignedDataObject();
        // The accepted change keeps Amount and adds Name after it, read back from the assigned
        // data object.
        Assert.Equal(["Amount", "Name"], now.ColumnNames);
    }

    [Fact]
    public async Task An_import_mapping_s_rows_are_changed_when_approved()
    {
        var app = new CalculationApp("Load", null!, null!, "loads", SourceCodeLanguage.CSharp, BaseApp.Categories.Calculation, null!, fixture.Project)
        { GlobalID = "load_5f1d7b62-0000-4000-8000-000000000005" };
        // An import mapping parameter, with no filter or sort settings.
        var import = new ColumnMappingParameterSignature { Name = "import", IsImportMapping = true, MaxColumns = 100 };
        app.ParameterSignatures.Add(import);
        var node = AppNodeHandler.Create(app, fixture.Project);
        fixture.Project.RootNode.AddChild(node);
        node.RegisterNode();
        // The mapping as the user's column dialog stored it from the source's preview.
        var stored = node.App.GetParameterSignature("import");
        // Two text columns, a and b, at source positions 0 and 1; only b also has a destination
        // position.
        var rows = new List<ApplicationLogic.DataObjects.ColumnMappingSettings.ColumnMappingSettings>
        {
            new("a") { ImportMappingSettings = new("a", ApplicationLogic.DataObjects.ColumnMappingSettings.ImportMappings.DataType.Text) { SourceColumnPosition = 0 } },
            new("b") { ImportMappingSettings = new("b", ApplicationLogic.DataObjects.ColumnMappingSettings.ImportMappings.DataType.Text) { SourceColumnPosition = 1, DestColumnPosition = 1 } },
        };
        // The mapping has no table name or source reference, only the project and one lane holding
        // both rows.
        var mapping = new ColumnMappingDataObject { Project = fixture.Project, ColumnLanes = [rows] };
        stored.AddAssignment(new ApplicationLogic.Assignments.ValueAssignment(mapping, fixture.Project));
        string id = fixture.IdOf(node);
        // Positions 0 and 1 select rows a and b, whose list index and source position agree here.
        // The first gets a new target name, the second a new target type.
        var change = new
        {
            nodeId = id, parameter = "import",
            columns = new object[] { new { position = 0, importTargetName = "Customer" }, new { position = 1, importTargetType = "WholeNumber" } },
        };

        var declined = await DeclinedAsync("oax_set_import_mapping", change);
        Assert.True(declined.Failed);
        // The destination name is still the "a" given at construction, so the decline changed
        // nothing.
        Assert.Equal("a", rows[0].ImportMappingSettings.DestColumnName);

        var set = await fixture.CallAsync("oax_set_import_mapping", change);
        Assert.False(set.Failed, Text(set.Answer));
        // Read back through the assigned data object, with lanes flattened in order, so now[0] is
        // a and now[1] is b.
        var now = ((ColumnMappingDataObject)stored.GetAssignedDataObject()).ColumnLanes.SelectMany(lane => lane).ToList();
        Assert.Equal("Customer", now[0].ImportMappingSettings.DestColumnName);
        Assert.Equal(ApplicationLogic.DataObjects.ColumnMappingSettings.ImportMappings.DataType.WholeNumber, now[1].ImportMappingSettings.DestinationType);
    }

    /// <summary>
    /// Makes one call while every approval is declined, and restores Accept in the finally even
    /// when the call throws.
    /// </summary>
    private async Task<(bool Failed, JsonElement Answer)> DeclinedAsync(string tool, object arguments)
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
}
