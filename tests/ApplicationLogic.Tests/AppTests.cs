/*
 * Runs each of the five app kinds from C# script source on projects kept in a temporary directory.
 * NewApp builds an app and puts the source into its first script. The parameter helpers attach
 * signatures that carry either a fixed value or a reference to another node's result. Node
 * registers the app in a node, and the test then calls Execute, EvaluateSwitch, Run or Test on
 * that node. ImportedProject is the shared starting point: it writes a small CSV and runs an
 * import app, and later tests read the "imported" table through a reference to that node's result
 * "Table". Further tests cover the licence refusal, freezing with result backups, signature data
 * and localized documentation.
 */
using ApplicationLogic.Apps;
using ApplicationLogic.Assignments;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.Licensing;
using ApplicationLogic.ParameterSignatures;
using ApplicationLogic.Scripting.ScriptTemplates;
using ApplicationLogic.Tasks;
using ApplicationLogic.Tree;

namespace ApplicationLogic.Tests;

/// <summary>
/// The five app kinds behind the licence: each app's own Execute (or Evaluate, or drill-down)
/// runs its compiled script against a project with a database; Run refuses without a template
/// licence; freezing keeps and restores results.
/// </summary>
public class AppTests
{
    /// <summary>
    /// Prepended to the scripts that are compiled and run, so they can use file, LINQ, collection,
    /// data-provider and data-object types without namespaces; the trailing newline puts the class
    /// on a line of its own.
    /// </summary>
    private const string Usings = "using System; using System.IO; using System.Linq; using System.Collections.Generic; using ApplicationLogic.Apps.DataProviders; using ApplicationLogic.DataObjects;\n";

    // Reads the CSV file named by the parameter "File" into the table "imported".
    private const string ImportSource = Usings + @"
public class Script
{
    public static void Run(ImportDataProvider dataProvider)
    {
        string[] lines = File.ReadAllLines((string)dataProvider.GetParameterData(""File"").Value);
        var inserter = dataProvider.Database.CreateTable(""imported"").GetDynamicInserter(true, System.Globalization.CultureInfo.InvariantCulture);
        inserter.SetHeader(lines[0].Split(';'));
        foreach (string line in lines.Skip(1)) { inserter.InsertRecord(line.Split(';')); }
        inserter.Finish();
        dataProvider.ExecutingApp.CreateTableResult(""Table"", new TableReferenceDataObject(""imported""), null, null, ""File"");
    }
}";

    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets its own directory for projects,
    /// CSV files and databases.
    /// </summary>
    private readonly TempDir _dir = new TempDir();

    /// <summary>
    /// The licence test formats its expected warning from Application.LanguageHandler, so a handler
    /// is ensured before each test.
    /// </summary>
    public AppTests() => Application.EnsureDefaultLanguageHandler();

    /// <summary>
    /// Every app type is created through reflection with the same eight constructor arguments: its
    /// type name, two nulls, the text "test app", C#, the Misc category, null and the owning
    /// project. The source replaces the code of Scripts[0], so construction must leave at least one
    /// script. The signatures are appended in the order given.
    /// </summary>
    private static T NewApp<T>(Project project, string source, params BaseParameterSignature[] signatures) where T : BaseApp
    {
        var app = (T)Activator.CreateInstance(typeof(T), typeof(T).Name, null, null, "test app", SourceCodeLanguage.CSharp, BaseApp.Categories.Misc, null, project)!;
        app.Scripts[0].SourceCode = source;
        app.ParameterSignatures.AddRange(signatures);
        return app;
    }

    /// <summary>
    /// A text parameter with one fixed-value assignment; a script reads it as
    /// GetParameterData(name).Value and casts it to string.
    /// </summary>
    private static BaseParameterSignature Text(string name, string value, Project project)
    {
        var signature = new TextParameterSignature { Name = name };
        signature.AddAssignment(new ValueAssignment(new TextDataObject(value), project));
        return signature;
    }

    /// <summary>
    /// Like Text, but the value is a file reference holding a path; ImportSource and the export
    /// script read that path through Value.
    /// </summary>
    private static BaseParameterSignature FileParameter(string name, string path, Project project)
    {
        var signature = new FileReferenceParameterSignature { Name = name };
        signature.AddAssignment(new ValueAssignment(new FileReferenceDataObject(path), project));
        return signature;
    }

    /// <summary>
    /// The assignment points at the result resultName of the node with that LocalID, so the script
    /// receives a TableReferenceDataObject and opens its TableName; the tests below pass the
    /// import's "Table".
    /// </summary>
    private static BaseParameterSignature Reference(string name, AppNodeHandler node, string resultName, Project project)
    {
        var signature = new TableReferenceParameterSignature { Name = name };
        signature.AddAssignment(new ReferenceAssignment(new PropertyReference(node.LocalID, resultName), project));
        return signature;
    }

    /// <summary>The app in a registered node of the project (the node works on its own copy).</summary>
    private static AppNodeHandler Node(BaseApp app, Project project)
    {
        var node = AppNodeHandler.Create(app, project);
        // The node is registered with the project before use; the references and GetAppNode below
        // find nodes by LocalID.
        node.RegisterNode();
        return node;
    }

    /// <summary>
    /// The CSV has a header and three rows separated by ';'. ReadAllLines yields no empty line for
    /// the final "\n", so the script inserts rows a, b and c. The returned node's "imported" table
    /// then has the columns name and amount.
    /// </summary>
    private (Project Project, AppNodeHandler Import) ImportedProject()
    {
        var project = Projects.WithDatabase(_dir);
        string csv = Path.Combine(_dir.Path, "in.csv");
        System.IO.File.WriteAllText(csv, "name;amount\na;1.5\nb;2\nc;4\n");
        var node = Node(NewApp<ImportApp>(project, ImportSource, FileParameter("File", csv, project)), project);
        node.App.Execute(node, new ExecuteAppTask(node));
        return (project, node);
    }

    [Fact]
    public void ImportApp_ReadsCsvNamedByItsFileParameter_IntoTableResult()
    {
        var (project, node) = ImportedProject();

        var result = Assert.IsType<TableReferenceResult>(Assert.Single(node.App.Results));
        var table = project.Database.GetTable(result.TableName);
        Assert.Equal(new[] { "name", "amount" }, table.GetColumnNames());
        Assert.Equal(3, table.GetRowCount());
        // The result's PropRef is the same (LocalID, "Table") pair that the Reference helper
        // builds, which is how later tests reach this table.
        Assert.Equal(new PropertyReference(node.LocalID, "Table"), result.PropRef);
    }

    [Fact]
    public void CalculationApp_ComputesTableFromItsInputReference()
    {
        var (project, import) = ImportedProject();
        const string source = Usings + @"
public class Script
{
    public static void Run(CalculationDataProvider dataProvider)
    {
        var input = dataProvider.Database.GetTable(((TableReferenceDataObject)dataProvider.GetParameterData(""Input"")).TableName);
        var inserter = dataProvider.Database.CreateTable(""doubled"").GetDynamicInserter(false);
        inserter.SetHeader(""name"", ""amount2"");
        using (var rows = input.GetColumnConnector(""name"", ""amount""))
        {
            rows.StartReading();
            for (object[] row = rows.GetNextRow(); row != null; row = rows.GetNextRow())
            {
                inserter.InsertRecord(row[0], Convert.ToDecimal(row[1]) * 2);
            }
        }
        inserter.Finish();
        dataProvider.ExecutingApp.CreateTableResult(""Doubled"", new TableReferenceDataObject(""doubled""), null, null, ""Input"");
    }
}";
        // The calculation's only parameter is the import's "Table" result; the script doubles
        // amount into the column amount2.
        var node = Node(NewApp<CalculationApp>(project, source, Reference("Input", import, "Table", project)), project);

        node.App.Execute(node, new ExecuteAppTask(node));

        var result = Assert.IsType<TableReferenceResult>(Assert.Single(node.App.Results));
        var amounts = project.Database.GetTable(result.TableName).GetColumn("amount2");
        // StartReading comes before GetValueAt, as it does for every read in these tests.
        amounts.StartReading();
        // The amounts 1.5, 2 and 4 doubled give 3, 4 and 8, read back by row index.
        Assert.Equal(new[] { 3m, 4m, 8m }, Enumerable.Range(0, 3).Select(i => Convert.ToDecimal(amounts.GetValueAt(i))));
    }

    [Fact]
    public void ExportApp_WritesItsInputTableToFile_AndHoldsFileReferenceResult()
    {
        var (project, import) = ImportedProject();
        string target = Path.Combine(_dir.Path, "out.txt");
        const string source = Usings + @"
public class Script
{
    public static void Run(ExportDataProvider dataProvider)
    {
        var input = dataProvider.Database.GetTable(((TableReferenceDataObject)dataProvider.GetParameterData(""Input"")).TableName);
        string path = (string)dataProvider.GetParameterData(""Target"").Value;
        var lines = new List<string> { string.Join(""|"", input.GetColumnNames()) };
        using (var rows = input.GetColumnConnector(input.GetColumnNames()))
        {
            rows.StartReading();
            for (object[] row = rows.GetNextRow(); row != null; row = rows.GetNextRow())
            {
                lines.Add(string.Join(""|"", row.Select(v => Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture))));
            }
        }
        File.WriteAllLines(path, lines);
        dataProvider.ExecutingApp.CreateResult(""File"", new FileReferenceDataObject(path), null);
    }
}";
        // Two parameters: the imported table by reference, and the path of the file to write.
        var node = Node(NewApp<ExportApp>(project, source, Reference("Input", import, "Table", project), FileParameter("Target", target, project)), project);

        node.App.Execute(node, new ExecuteAppTask(node));

        // The header and then the rows in insertion order, joined with '|'. Invariant formatting
        // keeps 1.5 written with a point.
        Assert.Equal(new[] { "name|amount", "a|1.5", "b|2", "c|4" }, System.IO.File.ReadAllLines(target));
        var result = Assert.IsType<FileReferenceResult>(Assert.Single(node.App.Results));
        // The FileReferenceResult holds the path that the script wrote to.
        Assert.Equal(target, result.DataObject.Value);
    }

    [Fact]
    public void SwitchApp_EvaluationDecidesWhetherTheBranchRuns()
    {
        var project = Projects.WithDatabase(_dir);
        const string source = Usings + @"
public class Script
{
    public static void Run(CalculationDataProvider dataProvider) { }
    public static bool Evaluate(CalculationDataProvider dataProvider) => (string)dataProvider.GetParameterData(""Go"").Value == ""yes"";
}";
        // The two nodes share the same source and differ only in Go; Evaluate compares that value
        // with "yes".
        var yes = Node(NewApp<SwitchApp>(project, source, Text("Go", "yes", project)), project);
        var no = Node(NewApp<SwitchApp>(project, source, Text("Go", "no", project)), project);

        // EvaluateSwitch returns what the script's Evaluate returned for that node.
        Assert.True(yes.EvaluateSwitch(new ExecuteAppTask(yes)));
        Assert.False(no.EvaluateSwitch(new ExecuteAppTask(no)));
        // A false evaluation still leaves the app Executed, not Failed.
        Assert.Equal(BaseApp.Status.Executed, no.App.ExecutionStatus);
    }

    [Fact]
    public void FunctionCallerApp_CallsDrilldownFunctionOfAnotherApp()
    {
        var project = Projects.WithDatabase(_dir);
        const string targetSource = Usings + @"
public class Script
{
    public static void Run(CalculationDataProvider dataProvider) { }
    public static object Double(CalculationDataProvider dataProvider, List<object> parameters, string tablePrefix)
    {
        dataProvider.ExecutingApp.CreateResult(tablePrefix + ""note"", new TextDataObject(""drilled""), ""Double"");
        return Convert.ToInt32(parameters[0]) * 2;
    }
}";
        // The caller finds its target through the LocalID passed as the text parameter "Target".
        // It calls Double with 21 and the prefix "dd_", then stores the return value and the name
        // of the function's single result as its own text result.
        const string callerSource = Usings + @"
public class Script
{
    public static void Run(FunctionCallerDataProvider dataProvider)
    {
        var target = dataProvider.Project.GetAppNode((string)dataProvider.GetParameterData(""Target"").Value);
        var call = target.App.CallDrilldownFunction(""Double"", new List<object> { 21 }, target, dataProvider.ExecutingTask, ""dd_"");
        dataProvider.ExecutingApp.CreateResult(""Answer"", new TextDataObject(call.ReturnValue + "" "" + call.Results.Single().Name), null);
    }
}";
        // The target needs no parameters; only its Double function is called.
        var target = Node(NewApp<CalculationApp>(project, targetSource), project);
        var caller = Node(NewApp<FunctionCallerApp>(project, callerSource, Text("Target", target.LocalID, project)), project);

        caller.App.Execute(caller, new ExecuteAppTask(caller));

        // 21 doubled is 42, and "dd_note" is the name that Double built from the prefix "dd_" plus
        // "note".
        Assert.Equal("42 dd_note", Assert.IsType<TextResult>(Assert.Single(caller.App.Results)).DataObject.Value);
        // The function's results went back with the call, not into the called app.
        Assert.Empty(target.App.Results);
    }

    [Fact]
    public void Run_WithoutTemplateLicence_RefusesWithWarningAndRunsNoScript()
    {
        var project = Projects.WithDatabase(_dir);
        // An empty licence folder, so the handler below can find no licence in it.
        string licences = Directory.CreateDirectory(Path.Combine(_dir.Path, "licences")).FullName;
        var application = new Application();
        // A fresh Application with a licence handler over that folder is set through reflection,
        // and the project is pointed at it.
        typeof(Application).GetProperty(nameof(Application.TemplateLicenses))!.SetValue(application, new TemplateLicenseHandler(application, "", licences));
        typeof(Project).GetProperty(nameof(Project.Application))!.SetValue(project, application);
        string marker = Path.Combine(_dir.Path, "ran.txt");
        // The script would write a marker file, so the file's absence after Run shows that the
        // script never ran.
        string source = Usings + "public class Script { public static void Run(CalculationDataProvider dataProvider) { File.WriteAllText(@\"" + marker + "\", \"ran\"); } }";
        var node = Node(NewApp<CalculationApp>(project, source), project);
        // The app asks for a template licence ID that nothing in the empty folder provides.
        node.App.TemplateLicenseID = "family_group";

        node.App.Run(node, new ExecuteAppTask(node));

        Assert.False(System.IO.File.Exists(marker));
        Assert.Equal(BaseApp.Status.Failed, node.App.ExecutionStatus);
        // The refusal is stored as the app's single result: the localized T1_ExecuteNotLicensed
        // text formatted with the app's name.
        string expected = string.Format(Application.LanguageHandler.AllText.Messages.Warnings.T1_ExecuteNotLicensed, node.App.Name);
        Assert.Equal(expected, Assert.Single(node.App.Results).DataObject.Value);
    }

    [Fact]
    public void FreezeAndUnfreeze_KeepAndRestoreResults()
    {
        var (project, node) = ImportedProject();

        node.FreezeApp(new NonCancelableTask(() => { }));
        Assert.True(node.App.IsFrozen);
        // The backups are written in the background: wait until the job registered and ended.
        for (int i = 0; i < 100 && (project.ResultRestore.IsBusy || (project.ResultRestore.GetRestoreInfos(node.LocalID)?.Count ?? 0) == 0); i++)
        {
            // Polls at most 100 times at 100 ms, about ten seconds, and stops early once
            // ResultRestore is idle and holds at least one restore info for the node; a null set
            // counts as zero.
            Thread.Sleep(100);
        }
        // A frozen app keeps its results through clearing and a run (no script runs, no licence asked).
        node.ClearResults();
        node.App.Run(node, new ExecuteAppTask(node));
        Assert.Single(node.App.Results);

        // Data lost: the table comes back from its backup.
        project.Database.DropTable("imported");
        // ImportResultBackups recreates the dropped "imported" table from the backup written after
        // freezing, with its three rows.
        node.ImportResultBackups();
        Assert.Equal(3, project.Database.GetTable("imported").GetRowCount());

        // After unfreezing, the node has no restore infos left and ClearResults empties the
        // results again.
        node.UnFreezeApp();
        Assert.False(node.App.IsFrozen);
        // GetRestoreInfos may return null, so an empty set takes its place for Assert.Empty.
        Assert.Empty(project.ResultRestore.GetRestoreInfos(node.LocalID) ?? new HashSet<Results.ResultRestore.BaseResultRestoreInfo>());
        node.ClearResults();
        Assert.Empty(node.App.Results);
    }

    [Fact]
    public void SignatureData_CoversScriptsAndSurvivesXmlCopy_CheckRefusesUnsignedApp()
    {
        var project = Projects.Bare();
        var app = NewApp<CalculationApp>(project, "public class Script { }");
        app.GlobalID = "calc_1";
        // The data is computed from the app in its current state; the lines below show which
        // changes alter it and which do not.
        string signed = OAAppFrame.Common.ReflectionHelper.ObjectToSignatureData(app);

        // A clone through the project gives identical data, so nothing that is signed is lost in
        // the copy.
        Assert.Equal(signed, OAAppFrame.Common.ReflectionHelper.ObjectToSignatureData(app.Clone(true, project)));
        // Renaming the node renames the app: the name is not signed.
        app.Name = "renamed";
        Assert.Equal(signed, OAAppFrame.Common.ReflectionHelper.ObjectToSignatureData(app));
        app.Scripts[0].SourceCode = "public class Script { static int x; }";
        // A one-line change to the script source is enough to change the data.
        Assert.NotEqual(signed, OAAppFrame.Common.ReflectionHelper.ObjectToSignatureData(app));

        // With no Signature the check reports SignatureMissing. With "AAAA" set and null passed,
        // it reports SignatureVendorMissing instead.
        Assert.Equal(BaseApp.SignatureMissing, app.CheckSignature(null));
        app.Signature = "AAAA";
        Assert.Equal(BaseApp.SignatureVendorMissing, app.CheckSignature(null));
    }

    [Fact]
    public void Documentation_InALanguage_FallsBackToOwnTexts()
    {
        var project = Projects.Bare();
        var app = NewApp<ImportApp>(project, "", new TextParameterSignature { Name = "File", DisplayName = "Datei", Description = "Pfad der Datei" });
        app.Name = "Einlesen";
        app.Keywords.Add("csv");
        // English texts keyed by NameItemID for the app's name and by the parameter name "File"
        // for its display text; no English description is given.
        app.LocalizationItems["en"] = new OAAppFrame.GeneralTypes.SerializableDictionary<string, string> { [BaseApp.NameItemID] = "Import", ["File"] = "File" };

        // The texts are saved with the app.
        app = (ImportApp)app.Clone(true, project);

        // "en-GB" picks up the "en" items: name "Import" and display text "File". The description
        // has no English item, so it keeps the app's own text, and the parameter type reads
        // "Text".
        var english = app.GetDocumentation("en-GB");
        // "dev" has no items, so the app's own name, display text and keywords come back.
        var own = app.GetDocumentation("dev");

        Assert.Equal(("Import", "Import", "File", "Pfad der Datei", "Text"), (english.Name, english.Role, english.Parameters[0].DisplayText, english.Parameters[0].Description, english.Parameters[0].Type));
        Assert.Equal(("Einlesen", "Datei"), (own.Name, own.Parameters[0].DisplayText));
        Assert.Equal(new[] { "csv" }, own.Keywords);
    }

    [Fact]
    public void RunTest_ChecksEveryEntryPointWithoutRunning()
    {
        var project = Projects.WithDatabase(_dir);
        // The template app's source is never set, so it keeps the scripts made by its constructor,
        // and Test passes for it.
        var template = Node((ImportApp)Activator.CreateInstance(typeof(ImportApp), "Template", null, null, "", SourceCodeLanguage.CSharp, BaseApp.Categories.Import, null, project)!, project);
        var withoutPreLoad = Node(NewApp<ImportApp>(project, ImportSource), project);

        template.Test(new ExecuteAppTask(template));
        // ImportSource defines no PreLoad, so Test throws an OAException whose message names it.
        var error = Assert.Throws<Exceptions.OAException>(() => withoutPreLoad.Test(new ExecuteAppTask(withoutPreLoad)));

        Assert.Contains("PreLoad", error.Message);
        // Test only checked the entry points: there are no results and no "imported" table.
        Assert.Empty(withoutPreLoad.App.Results);
        Assert.False(project.Database.TableExists("imported"));
    }
}
