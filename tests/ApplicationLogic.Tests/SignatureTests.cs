/*
 * Exercises parameter signatures. It covers how they take values from strings under a culture,
 * exact format and list delimiter, and how they refuse bad input. It checks how
 * ValidateAssignments sorts missing, surplus, wrongly typed and reference-based assignments. It
 * also checks how column mapping settings survive project XML and are reapplied from stored app
 * history. Where references are needed, a CalculationApp or ImportApp is placed as node n1 through
 * helpers of ResultsAndDataObjectsTests. The constructor makes sure a default language handler
 * exists, because the expected messages are formatted from its error texts.
 */
using System.Globalization;
using ApplicationLogic.Apps;
using ApplicationLogic.Assignments;
using ApplicationLogic.DatabaseWrapper.Columns;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.ColumnMappingSettings.Aggregates;
using ApplicationLogic.DataObjects.ColumnMappingSettings.Filters;
using ApplicationLogic.DataObjects.ColumnMappingSettings.ImportMappings;
using ApplicationLogic.DataTypes.DataObjects.ColumnMappingSettings.Sort;
using ApplicationLogic.DataTypes.Validation;
using ApplicationLogic.Exceptions;
using ApplicationLogic.ParameterSignatures;
using OAAppFrame.Common;
using Code = ApplicationLogic.DataTypes.Validation.ValidationStatus.ValidationCode;
using Settings = ApplicationLogic.DataObjects.ColumnMappingSettings.ColumnMappingSettings;

namespace ApplicationLogic.Tests;

public class SignatureTests
{
    public SignatureTests() => Application.EnsureDefaultLanguageHandler();

    /// <summary>
    /// These are the error templates of the active language handler. The tests format them with
    /// string.Format, so the expected text follows whatever language is loaded.
    /// </summary>
    private static OAAppFrame.Handlers.LanguageHandler.C_AllText.C_AllMessages.C_Errors Errors => Application.LanguageHandler.AllText.Messages.Errors;

    /// <summary>
    /// Takes the first data object's value from each assignment, in order, so parsed values can be
    /// compared directly.
    /// </summary>
    private static object[] Values(BaseParameterSignature signature) => signature.Assignments.Select(a => a.FirstAssignedDataObject.Value).ToArray();

    [Fact]
    public void AssignFromString_EachKind_ParsesWithCultureFormatAndDelimiter()
    {
        var project = Projects.Bare();
        var de = CultureInfo.GetCultureInfo("de-DE");
        // MaxAssignments is raised wherever a list supplies more than one value. The next test
        // shows that going over the limit is refused.
        var number = new NumberParameterSignature { MaxAssignments = 3 };
        var date = new DateParameterSignature();
        var time = new TimeParameterSignature { MaxAssignments = 2 };
        var text = new TextParameterSignature { MaxAssignments = 2 };
        var file = new FileReferenceParameterSignature();

        ((IAssignableFromString)number).AssignFromStringList("1.234,5#7", "#", project, de);
        ((IAssignableFromString)date).AssignFromStringParseExact("24/12/2025", project, CultureInfo.InvariantCulture, "dd/MM/yyyy");
        ((IAssignableFromString)time).AssignFromStringListParseExact("14.30;08.05", ";", project, CultureInfo.InvariantCulture, "HH.mm");
        ((IAssignableFromString)text).AssignFromStringList("a;;b", ";", project);
        ((IAssignableFromString)file).AssignFromString("in/data.csv", project);

        // Under de-DE, '.' groups thousands and ',' is the decimal mark. Split on '#', "1.234,5"
        // becomes 1234.5 and "7" becomes 7.
        Assert.Equal(new object[] { 1234.5m, 7m }, Values(number));
        Assert.Equal(new object[] { new DateTime(2025, 12, 24) }, Values(date));
        // Times are held as DateTime values counted from DateTime.MinValue: "14.30" is 14.5 hours
        // after it, and "08.05" is 485 minutes, that is 8*60+5.
        Assert.Equal(new object[] { DateTime.MinValue.AddHours(14.5), DateTime.MinValue.AddMinutes(485) }, Values(time));
        // The empty item between the two ';' is dropped rather than assigned as an empty string.
        Assert.Equal(new object[] { "a", "b" }, Values(text));
        Assert.IsType<FileReferenceDataObject>(file.GetAssignedDataObject());
        // The file reference keeps the project it was assigned with.
        Assert.Same(project, file.Assignments[0].Project);
        Assert.All(new BaseParameterSignature[] { number, date, time, text, file }, s => Assert.Equal(Code.OK, s.ValidateAssignments().Code));
    }

    [Fact]
    public void AssignFromString_BadValues_AreRefusedWithTheMessagesAndAssignNothing()
    {
        var project = Projects.Bare();
        var number = new NumberParameterSignature { Name = "n", MaxAssignments = 2 };
        var date = new DateParameterSignature();
        var bound = new TextParameterSignature { OnlyAllowValuesFromValueList = true, ValueList = { new ValueListItem("A", "a") } };

        // The message names the item that fails to parse. The "1" before it is not kept, as the
        // empty Assignments check below shows.
        Assert.Equal(string.Format(Errors.T1_DataObjectInvalidValue, "x"),
            Assert.Throws<OAException>(() => number.AssignFromStringList("1;x", ";", project, CultureInfo.InvariantCulture)).Message);
        // A date written in any form other than the exact format is refused, and the raw text
        // appears in the message.
        Assert.Equal(string.Format(Errors.T1_DataObjectInvalidValue, "2025-12-24"),
            Assert.Throws<OAException>(() => date.AssignFromStringParseExact("2025-12-24", project, CultureInfo.InvariantCulture, "dd.MM.yyyy")).Message);
        // An empty delimiter is refused outright.
        Assert.Equal(Errors.T_ParameterListDelimiterEmpty, Assert.Throws<OAException>(() => number.AssignFromStringList("1;2", "", project)).Message);
        // Three items against a limit of 2 fail with a message carrying the signature's name and
        // the limit.
        Assert.Equal(string.Format(Errors.T2_ParameterMaxAssignments, "n", 2), Assert.Throws<OAException>(() => number.AssignFromStringList("1;2;3", ";", project)).Message);
        // With OnlyAllowValuesFromValueList set, "b" is not in the value list and is refused,
        // while "a" is accepted below.
        Assert.Throws<OAException>(() => bound.AssignFromString("b", project));
        // None of the failed calls above leaves a partial assignment on number.
        Assert.Empty(number.Assignments);

        bound.AssignFromString("a", project);
        Assert.Equal("a", bound.GetAssignedDataObject().Value);
    }

    [Fact]
    public void ValidateAssignments_MissingTooManyWrongAndDanglingReferences()
    {
        var project = Projects.Bare();
        var app = ResultsAndDataObjectsTests.NewApp<CalculationApp>("Calc");
        ResultsAndDataObjectsTests.AddAppNode(project, "n1", app);
        var source = new TextParameterSignature { Name = "src" };
        app.ParameterSignatures.Add(source);
        var text = new TextParameterSignature { Name = "t" };

        // With no assignment, a required parameter is NotAssigned. Making it optional turns the
        // same state into HasDefaultValueUsed.
        Assert.Equal(Code.NotAssigned, text.ValidateAssignments().Code);
        text.IsOptional = true;
        Assert.Equal(Code.HasDefaultValueUsed, text.ValidateAssignments().Code);

        text.AssignValue("a");
        text.AddAssignment(new ValueAssignment(new TextDataObject("b"), project));
        // Two assignments give TooManyValues. The message is formatted from the name t and the
        // numbers 1 and 2.
        var tooMany = text.ValidateAssignments();
        Assert.Equal(Code.TooManyValues, tooMany.Code);
        Assert.Equal(string.Format(Errors.T3_ParamCheck_TooManyAssignments, "t", 1, 2), tooMany.Message);
        // While over the limit, AssignValue returns null.
        Assert.Null(text.AssignValue("c"));

        text.RemoveAllAssignments();
        text.AddAssignment(new ValueAssignment(new NumberDataObject(1m), project));
        // A number data object on a text signature gives InvalidValue.
        Assert.Equal(Code.InvalidValue, text.ValidateAssignments().Code);

        // A reference to a parameter takes its value and its state.
        text.RemoveAllAssignments();
        text.AddAssignment(new ReferenceAssignment(new ParameterReference("n1", "src"), project));
        // src has no value yet, so the referencing signature is also NotAssigned. After src is
        // given "s", it becomes OK and yields "s".
        Assert.Equal(Code.NotAssigned, text.ValidateAssignments().Code);
        source.AssignValue("s");
        Assert.Equal(Code.OK, text.ValidateAssignments().Code);
        Assert.Equal("s", text.GetAssignedDataObject().Value);

        text.RemoveAllAssignments();
        // A reference to a node id that is not in the tree gives ReferenceInvalid, and the message
        // names the referencing signature t.
        text.AddAssignment(new ReferenceAssignment(new ParameterReference("gone", "src"), project));
        var dangling = text.ValidateAssignments();
        Assert.Equal(Code.ReferenceInvalid, dangling.Code);
        Assert.Equal(string.Format(Errors.T1_ParameterReferenceInvalid, "t"), dangling.Message);

        // A result the node has not produced yet: its predecessor is to run.
        var table = new TableReferenceParameterSignature { Name = "tab" };
        table.AddAssignment(new ReferenceAssignment(new PropertyReference("n1", "Out"), project));
        // n1 has produced no Out result, so this assignment is DefinedResourceEmpty.
        Assert.Equal(Code.DefinedResourceEmpty, table.ValidateAssignments().Code);
        var found = new List<(int Call, Tree.AppNodeHandler Node)>();
        // FindDependencies appends to the list passed by ref, pairing a number with each node the
        // assignment depends on. Here the only such node is n1.
        table.FindDependencies(project, ref found, 0);
        Assert.Equal("n1", Assert.Single(found).Node.LocalID);

        var mapping = new ColumnMappingParameterSignature { Name = "map", MinColumns = 2 };
        mapping.AddAssignment(new ValueAssignment(new ColumnMappingDataObject { ColumnLanes = { new List<Settings> { new("a") } } }, project));
        // The single column in the lane falls short of MinColumns 2, and the message carries the
        // name and the minimum.
        Assert.Equal(string.Format(Errors.T1_ParamCheck_NotEnoughColumnsSelected, "map", 2), mapping.ValidateAssignments().Message);
    }

    [Fact]
    public void ColumnMappingSettings_WithFilterAggregateSortAndImport_SurviveProjectXml()
    {
        var project = Projects.Bare();
        var app = ResultsAndDataObjectsTests.NewApp<ImportApp>("Import");
        ResultsAndDataObjectsTests.AddAppNode(project, "n1", app);
        // The two lanes hold text, date, time and bool filters, a sort, number and text aggregates
        // and an import mapping, so each kind of settings goes through the XML round trip.
        var lane1 = new List<Settings>
        {
            new("name") { FilterSettings = new TextFilterSettings { Criteria = TextFilterSettings.FilterCriteria.StartsWith, CompareValue = "Ab", CaseSensitive = true },
                          SortSettings = new SortSettings { Mode = SortSettings.SortMode.Desc } },
            new("amount") { AggregateSettings = new LongAggregateSettings { Aggregate = NumberAggregateSettings.AggregateTypes.Median },
                            ImportMappingSettings = new ImportMappingSettings("Amount", DataType.WholeNumber) { SourceColumnPosition = 3, DataFormat = "N0" } },
        };
        var lane2 = new List<Settings>
        {
            new("day") { FilterSettings = new DateFilterSettings { Criteria = DateFilterSettings.FilterCriteria.Month, CompareNumber = 12 } },
            new("at") { FilterSettings = new TimeFilterSettings { Criteria = DateFilterSettings.FilterCriteria.AfterInclusive, CompareValue = DateTime.MinValue.AddHours(8) } },
            new("ok") { FilterSettings = new BoolFilterSettings { Criteria = BoolFilterSettings.FilterCriteria.Reference, Assignment = new ReferenceAssignment(new ParameterReference("n1", "flag"), project) },
                        AggregateSettings = new TextAggregateSettings { Aggregate = TextAggregateSettings.AggregateTypes.Max } },
        };
        var mapping = new ColumnMappingParameterSignature { Name = "map", CanFilter = true, AllowedColumnType = ColumnMappingParameterSignature.AllowedColumnTypes.StringOnly };
        // Besides the explicit table name and lanes, the data object is built with the project and
        // a reference to n1's Table property.
        mapping.AddAssignment(new ValueAssignment(new ColumnMappingDataObject(project, new PropertyReference("n1", "Table")) { TableName = "t1", ColumnLanes = { lane1, lane2 } }, project));
        app.ParameterSignatures.Add(mapping);
        // One signature of each further kind is added after the mapping. The loaded list must
        // therefore hold the mapping at index 0, followed by these types in this order.
        var kinds = new BaseParameterSignature[] { new NumberParameterSignature(), new TimeParameterSignature(), new BoolParameterSignature(), new PasswordParameterSignature(),
            new FileReferenceParameterSignature(), new ChartParameterSignature(), new ChartLayoutParameterSignature(), new TableLayoutParameterSignature(),
            new ValueListParameterSignature { ValueList = { new ValueListItem("One", 1m) } } };
        app.ParameterSignatures.AddRange(kinds);

        string xml = XMLFunctions.ObjectToString(project, Application.EXTRA_TYPES);
        var loaded = (Project)XMLFunctions.StringToObject(xml, typeof(Project), Application.EXTRA_TYPES);

        // Serializing the loaded project again must give the same XML text, which shows that no
        // property was lost or changed on load.
        Assert.Equal(xml, XMLFunctions.ObjectToString(loaded, Application.EXTRA_TYPES));
        // Single asserts that the root has exactly one child, the node added as n1.
        var loadedApp = Assert.IsType<Tree.AppNodeHandler>(Assert.Single(loaded.RootNode.Children)).App;
        Assert.Equal(kinds.Select(k => k.GetType()), loadedApp.ParameterSignatures.Skip(1).Select(s => s.GetType()));
        var lanes = Assert.IsType<ColumnMappingDataObject>(loadedApp.ParameterSignatures[0].GetAssignedDataObject()).ColumnLanes;
        Assert.Equal("Ab", Assert.IsType<TextFilterSettings>(lanes[0][0].FilterSettings).CompareValue);
        Assert.Equal(SortSettings.SortMode.Desc, lanes[0][0].SortSettings.Mode);
        Assert.Equal(NumberAggregateSettings.AggregateTypes.Median, Assert.IsType<LongAggregateSettings>(lanes[0][1].AggregateSettings).Aggregate);
        Assert.Equal(DataType.WholeNumber, lanes[0][1].ImportMappingSettings.DestinationType);
        Assert.Equal(12, Assert.IsType<DateFilterSettings>(lanes[1][0].FilterSettings).CompareNumber);
        // The time filter's compare value comes back as a TimeDataObject held by the filter's
        // assignment.
        Assert.IsType<TimeDataObject>(lanes[1][1].FilterSettings.Assignment.DataObject);
        // The bool filter set to Reference keeps its ParameterReference, and Assert.Equal compares
        // it with a newly built one.
        Assert.Equal(new ParameterReference("n1", "flag"), Assert.IsType<ReferenceAssignment>(lanes[1][2].FilterSettings.Assignment).Reference);
        // ColumnNames lists the columns of all lanes in lane order: lane 1 gives name and amount,
        // and lane 2 gives day, at and ok.
        Assert.Equal(new[] { "name", "amount", "day", "at", "ok" }, ((ColumnMappingDataObject)loadedApp.ParameterSignatures[0].GetAssignedDataObject()).ColumnNames);
    }

    [Fact]
    public void ColumnMappingHistory_ReappliesSettingsPerColumnType_TextColumnsIncluded()
    {
        using var dir = new TempDir();
        var project = Projects.WithDatabase(dir);
        var table = project.Database.CreateTable("t1");
        table.CreateColumn("name", typeof(TextColumn));
        table.CreateColumn("amount", typeof(LongColumn));
        table.CreateColumn("flag", typeof(BoolColumn));
        var app = ResultsAndDataObjectsTests.NewApp<CalculationApp>("Calc");
        // UseAssignmentHistory is set so that CreateAppHistory below records this mapping's
        // settings.
        var mapping = new ColumnMappingParameterSignature { Name = "map", UseAssignmentHistory = true };
        app.ParameterSignatures.Add(mapping);
        var before = new ColumnMappingDataObject { TableName = "t1" };
        // flag is a bool column but is given a text aggregate, and gone has no column in t1. The
        // assertions below show that neither of them ends up in the reapplied lane.
        before.ColumnLanes.Add(new List<Settings>
        {
            new("name") { AggregateSettings = new TextAggregateSettings { Aggregate = TextAggregateSettings.AggregateTypes.Max } },
            new("amount") { AggregateSettings = new DecimalAggregateSettings { Aggregate = NumberAggregateSettings.AggregateTypes.Sum } },
            new("flag") { AggregateSettings = new TextAggregateSettings() },
            new("gone"),
        });
        mapping.AddAssignment(new ValueAssignment(before, project));
        var handler = new AppHistoryHandler();
        // The history is taken while before is assigned, then written to XML and read back, so the
        // stored copy is the one that gets applied.
        handler.CreateAppHistory(app);
        var stored = (AppHistoryHandler)XMLFunctions.StringToObject(XMLFunctions.ObjectToString(handler, Application.EXTRA_TYPES), typeof(AppHistoryHandler), Application.EXTRA_TYPES);

        var current = new ColumnMappingDataObject { TableName = "t1" };
        // The current mapping selects only flag, and applying the history replaces this lane.
        current.ColumnLanes.Add(new List<Settings> { new("flag") });
        mapping.RemoveAllAssignments();
        mapping.AddAssignment(new ValueAssignment(current, project));
        // Histories are keyed by Calc_id for this app and, within it, by the signature name map.
        stored.AppHistories["Calc_id"].ParameterHistories["map"].ApplyHistory(mapping, project);

        var lane = Assert.Single(current.ColumnLanes);
        // After the history is applied, the lane holds exactly name and amount, and neither flag
        // nor gone remains.
        Assert.Equal(new[] { "name", "amount" }, lane.Select(s => s.ColumnName));
        Assert.Equal(TextAggregateSettings.AggregateTypes.Max, Assert.IsType<TextAggregateSettings>(lane[0].AggregateSettings).Aggregate);
        // The stored decimal Sum comes back as a LongAggregateSettings with Sum, matching amount's
        // LongColumn. The text column keeps its text Max.
        Assert.Equal(NumberAggregateSettings.AggregateTypes.Sum, Assert.IsType<LongAggregateSettings>(lane[1].AggregateSettings).Aggregate);
    }
}
