using System.Text.Json;
using ApplicationLogic.Apps;
using ApplicationLogic.DataObjects;
using ApplicationLogic.ParameterSignatures;
using ApplicationLogic.Scripting.ScriptTemplates;
using ApplicationLogic.Tree;

namespace TelraDor.Tests;

/// <summary>Issue 25: filters and column mappings set through the SDK client after the user approves.</summary>
public sealed class McpServerMappingTests(McpServerFixture fixture) : IClassFixture<McpServerFixture>
{
    private static string Text(JsonElement answer) => answer.ToString();

    /// <summary>A step below Calc that filters and picks columns of Calc's result.</summary>
    private AppNodeHandler Pick()
    {
        var app = new CalculationApp("Pick", null!, null!, "picks", SourceCodeLanguage.CSharp, BaseApp.Categories.Calculation, null!, fixture.Project)
        { GlobalID = "pick_4e0c6a51-0000-4000-8000-000000000004" };
        app.ParameterSignatures.Add(new ColumnMappingParameterSignature { Name = "rows", CanFilter = true, MaxColumns = 100 });
        app.ParameterSignatures.Add(new ColumnMappingParameterSignature { Name = "cols", CanSort = true, MinColumns = 1, MaxColumns = 100 });
        var node = AppNodeHandler.Create(app, fixture.Project);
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
        string id = fixture.IdOf(pick), calc = fixture.IdOf(fixture.Calc);

        var declined = await DeclinedAsync("oax_set_filter", new
        {
            nodeId = id, parameter = "rows", fromNode = calc, fromResult = "Out",
            conditions = new[] { new { column = "Amount", criteria = "Greater", value = 20 } },
        });
        Assert.True(declined.Failed);
        Assert.False(pick.App.GetParameterSignature("rows").IsAssigned);

        var filter = await fixture.CallAsync("oax_set_filter", new
        {
            nodeId = id, parameter = "rows", fromNode = calc, fromResult = "Out",
            conditions = new[] { new { column = "Amount", criteria = "Greater", value = 20 } },
        });
        Assert.False(filter.Failed, Text(filter.Answer));
        Assert.True(pick.App.GetParameterSignature("rows").IsAssigned);

        var columns = await fixture.CallAsync("oax_set_column_mapping", new
        {
            nodeId = id, parameter = "cols", fromNode = calc, fromResult = "Out",
            columns = new[] { new { column = "Name", sort = "Asc" } },
        });
        Assert.False(columns.Failed, Text(columns.Answer));
        Assert.True(pick.App.GetParameterSignature("cols").IsAssigned);
        Assert.Contains(fixture.Asked, question => question.Contains("„Pick“"));
    }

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
