/*
 * Tests results and data objects. Small helpers create apps through non-public constructors and
 * hang their nodes directly under the project root. The tests then check that a project holding
 * every result and data-object kind survives an XML round trip, that property references resolve
 * and validate and count as values, and how chart series read points from a table and export to
 * CSV and JSON. Two further tests cover column layouts pulled from a parent table and the
 * lane-based column mapping text.
 */
using ApplicationLogic.Apps;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.ChartData;
using ApplicationLogic.DataObjects.ChartData.DataPoints;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.DataTypes.Validation;
using ApplicationLogic.Tree;
using OAAppFrame.Common;
using System.Threading;

namespace ApplicationLogic.Tests;

public class ResultsAndDataObjectsTests
{
    public ResultsAndDataObjectsTests() => Application.EnsureDefaultLanguageHandler();

    /// <summary>
    /// Unlike ProjectFixture.Add, this always places the node under the root by setting
    /// ParentHandler and adding to Children directly, then registers it.
    /// </summary>
    internal static AppNodeHandler AddAppNode(Project project, string localId, BaseApp app)
    {
        var node = (AppNodeHandler)Activator.CreateInstance(typeof(AppNodeHandler), nonPublic: true)!;
        node.Project = project;
        node.LocalID = localId;
        node.App = app;
        app.Project = project;
        node.ParentHandler = project.RootNode;
        project.RootNode.Children.Add(node);
        node.RegisterNode();
        return node;
    }

    internal static T NewApp<T>(string name) where T : BaseApp
    {
        var app = (T)Activator.CreateInstance(typeof(T), nonPublic: true)!;
        app.Name = name;
        // GlobalID is derived with the suffix "_id", so "Calc" gets "Calc_id".
        app.GlobalID = name + "_id";
        return app;
    }

    [Fact]
    public void ProjectGraphWithEveryResultAndDataObjectKind_SurvivesXmlUnchanged()
    {
        var project = Projects.Bare();
        var app = NewApp<ImportApp>("Import");
        AddAppNode(project, "n1", app);
        // The inheritance fields are filled so that they too pass through the XML round trip.
        var tableLayout = new TableLayoutDataObject { GlobalID = Guid.NewGuid(), PullParentTableLayout = true, PullParentTableLayoutTabRefName = "T" };
        tableLayout.ColumnLayouts.Add(new ColumnLayoutDataObject("a") { ColumnDisplayName = "A", Position = 2, Width = 40 });
        tableLayout.ParentTableRefInfoList.Add(new PropertyReference("n0", "T"));
        var chart = new ChartDataObject { Reference = new PropertyReference("n1", "Table"), XAxisIsNumeric = true };
        chart.DataSeries.Add("s1", new SingleValueColumnDataSeries { ValueColumnName = "a", LabelColumnNames = { "l" } });
        chart.DataSeries.Add("s2", new DoubleValueColumnDataSeries { ValueColumnName1 = "a", ValueColumnName2 = "b" });
        chart.DataSeries.Add("s4", new FourValueColumnDataSeries { ValueColumnName1 = "a", ValueColumnName2 = "b", ValueColumnName3 = "c", ValueColumnName4 = "d" });
        var chartLayout = new ChartLayoutDataObject { GlobalID = Guid.NewGuid(), ChartTitle = "C", ShowLegend = true };
        chartLayout.SeriesLayouts.Add(new DataSeriesLayoutDataObject { GlobalID = Guid.NewGuid(), SeriesName = "s1", SeriesColor = System.Drawing.Color.FromArgb(255, 10, 20, 30) });
        app.Results.Add(new TextResult("Text", new FreezableTextDataObject("hello"), null, project));
        app.Results.Add(new TableReferenceResult("Table", new TableReferenceDataObject("t1"), tableLayout, "F", "P", project));
        app.Results.Add(new ChartResult("Chart", chart, chartLayout, null, project));
        app.Results.Add(new FileReferenceResult("File", new FileReferenceDataObject("out/a.csv"), null, project));
        app.Results.Add(new ExceptionResult("Error", new ExceptionDataObject(new InvalidOperationException("bad")), null, project));
        app.Properties.Add("text", new TextDataObject("x") { DisplayValue = "X" });
        app.Properties.Add("number", new NumberDataObject(12.5m));
        app.Properties.Add("date", new DateDataObject(new DateTime(2024, 5, 6)));
        app.Properties.Add("time", new TimeDataObject(TimeSpan.FromMinutes(75)));
        app.Properties.Add("bool", new BoolDataObject(true));
        app.Properties.Add("table", new TableReferenceDataObject("t2"));
        app.Properties.Add("ref", new PropertyReferenceDataObject(new PropertyReference("n1", "Text")));
        app.Properties.Add("mapping", new ColumnMappingDataObject(project, new PropertyReference("n1", "Table")) { TableName = "t1" });
        project.AddProjectResult(new PropertyReference("n1", "Text"));
        project.AddOrReplaceResultLayout(new PropertyReference("n1", "Text"), new ResultLayoutDataObject("Greeting"));
        project.TableLayoutStore.Layouts.Add(tableLayout);

        // The project is serialized, read back and serialized again; equal strings show that
        // everything written is read back.
        string xml = XMLFunctions.ObjectToString(project, Application.EXTRA_TYPES);
        var loaded = (Project)XMLFunctions.StringToObject(xml, typeof(Project), Application.EXTRA_TYPES);

        Assert.Equal(xml, XMLFunctions.ObjectToString(loaded, Application.EXTRA_TYPES));
        var loadedApp = Assert.IsType<ImportApp>(Assert.IsType<AppNodeHandler>(Assert.Single(loaded.RootNode.Children)).App);
        // Each result keeps its concrete type and its order after loading.
        Assert.Equal(new[] { typeof(TextResult), typeof(TableReferenceResult), typeof(ChartResult), typeof(FileReferenceResult), typeof(ExceptionResult) }, loadedApp.Results.Select(r => r.GetType()));
        // The TimeSpan property comes back as 75 minutes.
        Assert.Equal(TimeSpan.FromMinutes(75), loadedApp.Properties["time"].Value);
        Assert.Equal("t1", ((TableReferenceResult)loadedApp.Results[1]).TableName);
        // The series dictionary keeps the derived type FourValueColumnDataSeries under "s4".
        Assert.IsType<FourValueColumnDataSeries>(((ChartDataObject)loadedApp.Results[2].DataObject).DataSeries["s4"]);
        Assert.Contains(new PropertyReference("n1", "Text"), loaded.ProjectResults);
    }
}

public class ReferenceTests
{
    public ReferenceTests() => Application.EnsureDefaultLanguageHandler();

    [Fact]
    public void PropertyReference_FindsResultAndValidates()
    {
        var project = Projects.Bare();
        var app = ResultsAndDataObjectsTests.NewApp<CalculationApp>("Calc");
        ResultsAndDataObjectsTests.AddAppNode(project, "n1", app);
        var result = new TextResult("Sum", new TextDataObject("42"), null, project);
        app.Results.Add(result);
        app.Properties.Add("Prop", new NumberDataObject(1m));

        var toResult = new PropertyReference("n1", "Sum");
        // A reference to a result resolves to that same instance.
        Assert.Same(result, toResult.GetCorrespondingResult(project));
        Assert.Equal(ValidationStatus.ValidationCode.OK, toResult.Validate(project).Code);
        // A name found among the properties also validates as OK.
        Assert.Equal(ValidationStatus.ValidationCode.OK, new PropertyReference("n1", "Prop").Validate(project).Code);
        // A known node with an unknown name gives ReferencedObjectMissing, while an unknown node
        // gives ReferenceInvalid; the same missing name resolves to null.
        Assert.Equal(ValidationStatus.ValidationCode.ReferencedObjectMissing, new PropertyReference("n1", "NotRun").Validate(project).Code);
        Assert.Equal(ValidationStatus.ValidationCode.ReferenceInvalid, new PropertyReference("gone", "Sum").Validate(project).Code);
        Assert.Null(new PropertyReference("n1", "NotRun").GetCorrespondingResult(project));
    }

    [Fact]
    public void References_AreValues_AndKeyProjectData()
    {
        var project = Projects.Bare();
        var app = ResultsAndDataObjectsTests.NewApp<CalculationApp>("Calc");
        ResultsAndDataObjectsTests.AddAppNode(project, "n1", app);
        var result = new TextResult("Sum", new TextDataObject("42"), null, project);
        result.SetPropertyReference(new PropertyReference("n1", "Sum"));
        app.Results.Add(result);

        // The same reference added twice leaves one entry, so references compare by their parts.
        project.AddProjectResult(new PropertyReference("n1", "Sum"));
        project.AddProjectResult(new PropertyReference("n1", "Sum"));
        project.AddOrReplaceResultLayout(new PropertyReference("n1", "Sum"), new ResultLayoutDataObject("Total"));

        Assert.Single(project.ProjectResults);
        // A ParameterReference and a PropertyReference with equal parts are still unequal.
        Assert.NotEqual<AppNodeReference>(new ParameterReference("n1", "Sum"), new PropertyReference("n1", "Sum"));
        Assert.True(result.IsProjectResult);
        // The result layout "Total" replaces the result's name "Sum" as its display name.
        Assert.True(result.HasCustomDisplayName);
        Assert.Equal("Total", result.DisplayName);
    }
}

public class ChartAndLayoutTests
{
    public ChartAndLayoutTests() => Application.EnsureDefaultLanguageHandler();

    private static ChartResult ChartOverTable(Project project)
    {
        // Three rows, where the middle row has a null y.
        Projects.AddTable(project, "data", new[] { "x", "y", "lbl" },
            new object[] { 1L, 1.5m, "a" }, new object[] { 2L, null!, "b" }, new object[] { 3L, 4m, "c" });
        var app = ResultsAndDataObjectsTests.NewApp<CalculationApp>("Calc");
        ResultsAndDataObjectsTests.AddAppNode(project, "n1", app);
        app.Results.Add(new TableReferenceResult("Data", new TableReferenceDataObject("data"), null, null, null, project));
        var chart = new ChartDataObject { Reference = new PropertyReference("n1", "Data"), Project = project };
        chart.DataSeries.Add("y", new SingleValueColumnDataSeries { ValueColumnName = "y", LabelColumnNames = { "lbl" } });
        chart.DataSeries.Add("range", new DoubleValueColumnDataSeries { ValueColumnName1 = "x", ValueColumnName2 = "y" });
        var layout = new ChartLayoutDataObject { ChartTitle = "T" };
        layout.SeriesLayouts.Add(new DataSeriesLayoutDataObject { SeriesName = "y", SeriesDisplayName = "Yield" });
        var chartResult = new ChartResult("Chart", chart, layout, null, project);
        app.Results.Add(chartResult);
        return chartResult;
    }

    [Fact]
    public void ChartSeries_ReadPointsFromTable_AndExportWritesCsvAndJson()
    {
        using var dir = new TempDir();
        var project = Projects.WithDatabase(dir);
        var chartResult = ChartOverTable(project);

        var points = ((SingleValueColumnDataSeries)((ChartDataObject)chartResult.DataObject).DataSeries["y"])
            .GetSeriesPoints(project, new PropertyReference("n1", "Data"), 2, null, CancellationToken.None).ToList();
        Assert.Equal(new double?[] { 1.5, null }, points.Select(p => p.Value1));
        Assert.Equal("b", points[1].Label.Values[0]);

        string csv = Path.Combine(dir.Path, "chart.csv");
        Assert.Equal(csv, Helper.ExportResultWriter_Chart.WriteExportFile(chartResult, new ProjectResultExportSetupChart { Type = ProjectResultExportSetupChartType.CSV }, csv));
        // The header uses the layout's display name "Yield" for "y", and "range" with _Min and
        // _Max for the two-column series. The Index column holds the label. Row "a" gives range 1
        // and 1.5 from x and y, and the null y leaves empty cells in row "b".
        Assert.Equal(new[] { "Index;Yield;range_Min;range_Max", "a;1.5;1;1.5", "b;;2;", "c;4;3;4" }, File.ReadAllLines(csv));

        string json = Path.Combine(dir.Path, "chart.json");
        Helper.ExportResultWriter_Chart.WriteExportFile(chartResult, new ProjectResultExportSetupChart { Type = ProjectResultExportSetupChartType.JSON }, json);
        using var doc = System.Text.Json.JsonDocument.Parse(File.ReadAllText(json));
        var series = doc.RootElement.GetProperty("series");
        Assert.Equal("Yield", series[0].GetProperty("displayName").GetString());
        // The third point keeps its value 4, and the second point's missing y is written as JSON
        // null.
        Assert.Equal(4, series[0].GetProperty("dataPoints")[2].GetProperty("value").GetDouble());
        Assert.Equal(System.Text.Json.JsonValueKind.Null, series[0].GetProperty("dataPoints")[1].GetProperty("value").ValueKind);
    }

    [Fact]
    public void TableLayout_PulledFromParent_MergesMatchingColumnsOnly()
    {
        using var dir = new TempDir();
        var project = Projects.WithDatabase(dir);
        // Column "b" is text in parent but a number in child; "c" exists only in parent, "d" only
        // in child.
        Projects.AddTable(project, "parent", new[] { "a", "b", "c" }, new object[] { 1L, "x", 1L });
        Projects.AddTable(project, "child", new[] { "a", "b", "d" }, new object[] { 1L, 2L, 3L });

        var parentApp = ResultsAndDataObjectsTests.NewApp<CalculationApp>("P");
        var parentNode = ResultsAndDataObjectsTests.AddAppNode(project, "p", parentApp);
        var parentLayout = new TableLayoutDataObject { InheritTableLayout = true };
        parentLayout.ColumnLayouts.Add(new ColumnLayoutDataObject("a") { ColumnDisplayName = "Alpha" });
        parentLayout.ColumnLayouts.Add(new ColumnLayoutDataObject("b") { ColumnDisplayName = "Beta" });
        parentLayout.ColumnLayouts.Add(new ColumnLayoutDataObject("c") { ColumnDisplayName = "Gamma" });
        var parentResult = new TableReferenceResult("T", new TableReferenceDataObject("parent"), parentLayout, null, null, project);
        parentResult.SetPropertyReference(new PropertyReference("p", "T"));
        parentApp.Results.Add(parentResult);

        var childApp = ResultsAndDataObjectsTests.NewApp<CalculationApp>("C");
        var childNode = ResultsAndDataObjectsTests.AddAppNode(project, "c", childApp);
        // AddAppNode always attaches under the root, so the child node is moved below the parent
        // node by hand.
        project.RootNode.Children.Remove(childNode);
        childNode.ParentHandler = parentNode;
        parentNode.Children.Add(childNode);
        var childLayout = new TableLayoutDataObject { PullParentTableLayout = true };
        childLayout.ColumnLayouts.Add(new ColumnLayoutDataObject("a") { ColumnDisplayName = "local" });
        childLayout.ColumnLayouts.Add(new ColumnLayoutDataObject("d") { ColumnDisplayName = "Delta" });
        childApp.Results.Add(new TableReferenceResult("T2", new TableReferenceDataObject("child"), childLayout, null, null, project));

        // The child's own display name "local" for "a" is replaced by the parent's "Alpha".
        childNode.ProcessLayoutInheritance();

        // a is taken over, b differs in type and c is not in the child's table; d stays local.
        Assert.Equal(new[] { "a:Alpha", "d:Delta" }, childLayout.ColumnLayouts.Select(l => $"{l.ColumnName}:{l.ColumnDisplayName}"));
        // The child records which parent result it inherited from.
        Assert.Equal(new PropertyReference("p", "T"), childLayout.LastLayoutInheritanceFromTableRef);
        Assert.Contains(new PropertyReference("p", "T"), childLayout.ParentTableRefInfoList);
        // The parent's layout is left unchanged.
        Assert.Equal("Alpha", parentLayout.ColumnLayouts[0].ColumnDisplayName);
    }
}

public class ColumnMappingDataObjectTests
{
    [Fact]
    public void ColumnNamesAndCriteriaText_FollowTheLanes()
    {
        // No project is passed; building the names and the display text needs none here.
        var mapping = new ColumnMappingDataObject(null!, new PropertyReference("n1", "T"))
        {
            ColumnLanes =
            {
                new() { new("a") { FilterSettings = new DataObjects.ColumnMappingSettings.Filters.TextFilterSettings { Criteria = DataObjects.ColumnMappingSettings.Filters.TextFilterSettings.FilterCriteria.Equal, CompareValue = "x" } },
                        new("b") { FilterSettings = new DataObjects.ColumnMappingSettings.Filters.LongFilterSettings { Criteria = DataObjects.ColumnMappingSettings.Filters.NumberFilterSettings.FilterCriteria.Greater, CompareValue = 3 } } },
                new() { new("a") { FilterSettings = new DataObjects.ColumnMappingSettings.Filters.TextFilterSettings { Criteria = DataObjects.ColumnMappingSettings.Filters.TextFilterSettings.FilterCriteria.Null } }, new("c") },
            }
        };

        // Column names are taken across the lanes in first-seen order, with the repeated "a"
        // listed once.
        Assert.Equal(new[] { "a", "b", "c" }, mapping.ColumnNames);
        // Each lane becomes a bracketed AND of its filtered columns, and lanes are joined by OR.
        // Text values are quoted and numbers are not, and "c" has no filter so it is left out.
        Assert.Equal("(a Equal 'x' AND b Greater 3) OR (a Null)", mapping.CriteriumDisplayString);
    }
}
