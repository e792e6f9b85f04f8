/*
 * Compiles script templates in C# and VB with ScriptCompiler, finds the generated type named
 * Script in the returned assembly, and calls its static methods by name with a data provider built
 * for the test. Template code is changed before compiling by swapping one marker in SourceCode, so
 * each edit depends on the template text holding that marker exactly once. Projects come from the
 * shared helpers, either bare or backed by a temporary database, and tests that use a database
 * close it at the end. Separate tests check that a compile error names the script and line, and
 * that a script survives project XML.
 */
using ApplicationLogic.Apps;
using ApplicationLogic.Apps.DataProviders;
using ApplicationLogic.DatabaseWrapper.TableUtility;
using ApplicationLogic.Exceptions;
using ApplicationLogic.Scripting.Compiling;
using ApplicationLogic.Scripting.ScriptTemplates;
using ApplicationLogic.Tree;
using OAAppFrame.Common;
using System.Reflection;

namespace ApplicationLogic.Tests;

public class ScriptingTests
{
    /// <summary>
    /// Builds a data provider the way an app node would hold it: a CalculationApp and an
    /// AppNodeHandler are created through their non-public constructors, both pointed at the
    /// project, and the node is linked to the app. The provider constructor is then called with the
    /// node, the project and null, so T must have such a three-argument constructor.
    /// </summary>
    private static T NewProvider<T>(Project project) where T : BaseDataProvider
    {
        var app = (BaseApp)Activator.CreateInstance(typeof(CalculationApp), nonPublic: true)!;
        app.Project = project;
        var node = (AppNodeHandler)Activator.CreateInstance(typeof(AppNodeHandler), nonPublic: true)!;
        node.Project = project;
        node.App = app;
        return (T)Activator.CreateInstance(typeof(T), node, project, null)!;
    }

    /// <summary>Replaces the one occurrence of marker in the script's source.</summary>
    private static void Fill(BaseScript script, string marker, string code)
    {
        // Splitting on the marker gives one more piece than there are occurrences, so dropping the
        // first piece and asserting a single remainder checks for exactly one occurrence. For
        // example, "a//Xb" split on "//X" gives ["a", "b"], which leaves one piece. Without this
        // check, Replace would quietly change every occurrence, or none.
        Assert.Single(script.SourceCode.Split(marker)[1..]);
        script.SourceCode = script.SourceCode.Replace(marker, code);
    }

    private static bool IsVB(SourceCodeLanguage language) => language == SourceCodeLanguage.VB;

    /// <summary>
    /// Each template must compile on its own in both languages. Apart from EmptyScript, each must
    /// expose a Run method whose only parameter is the provider class named by the template's
    /// DataProviderClass.
    /// </summary>
    [Theory]
    [InlineData(typeof(EmptyScript), SourceCodeLanguage.CSharp)]
    [InlineData(typeof(EmptyScript), SourceCodeLanguage.VB)]
    [InlineData(typeof(CalculationScript), SourceCodeLanguage.CSharp)]
    [InlineData(typeof(CalculationScript), SourceCodeLanguage.VB)]
    [InlineData(typeof(ExportScript), SourceCodeLanguage.CSharp)]
    [InlineData(typeof(ExportScript), SourceCodeLanguage.VB)]
    [InlineData(typeof(FunctionCallerScript), SourceCodeLanguage.CSharp)]
    [InlineData(typeof(FunctionCallerScript), SourceCodeLanguage.VB)]
    public void Template_GeneratesScriptWhoseRunTakesItsDataProvider(Type templateType, SourceCodeLanguage language)
    {
        // Templates are built by reflection from a script name and a language, so every listed
        // template type needs a (string, SourceCodeLanguage) constructor.
        var script = (BaseScript)Activator.CreateInstance(templateType, "Main", language)!;
        var project = Projects.Bare();

        Assembly assembly = ScriptCompiler.Compile("app", new[] { script });
        // The assembly must contain exactly one type named Script, and the Invoke calls below look
        // it up by that name.
        Type scriptType = Assert.Single(assembly.GetTypes(), t => t.Name == "Script");

        if (script is EmptyScript)
        {
            // An EmptyScript compiles to a Script type that declares no public static methods, so
            // there is no Run to check.
            Assert.Empty(scriptType.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly));
            return;
        }
        // The provider type is looked up by its simple name among all types in the assembly that
        // defines BaseDataProvider. Single throws if the name matches no type or more than one.
        Type providerType = typeof(BaseDataProvider).Assembly.GetTypes().Single(t => t.Name == script.DataProviderClass);
        Assert.Equal(providerType, Assert.Single(scriptType.GetMethod("Run")!.GetParameters()).ParameterType);
        // The provider is created with a null node and the bare project, and the unedited
        // template's Run must return null.
        Assert.Null(ScriptCompiler.Invoke(assembly, "Script", "Run", Activator.CreateInstance(providerType, null, project, null)));
        ScriptCompiler.Unload(assembly);
    }

    [Theory]
    [InlineData(SourceCodeLanguage.CSharp)]
    [InlineData(SourceCodeLanguage.VB)]
    public void ImportScript_RunFillsTableThroughDatabase_PreLoadReturnsPreview(SourceCodeLanguage language)
    {
        // TempDir is disposed at the end of the method, after the database has been closed on the
        // last line, and it deletes the directory.
        using var dir = new TempDir();
        var project = Projects.WithDatabase(dir);
        var script = new ImportScript("Main", language);
        // The placeholder comment differs by language, so the body put in its place matches it.
        // Both bodies create the table imported with the columns name and n, insert two rows
        // through a dynamic inserter, and call Finish.
        Fill(script, IsVB(language) ? "' Your code here" : "// Your code here", IsVB(language)
            ? "Dim inserter = dataProvider.Database.CreateTable(\"imported\").GetDynamicInserter(False)\r\n        inserter.SetHeader(New String() {\"name\", \"n\"})\r\n        inserter.InsertRecord(New Object() {\"a\", 1})\r\n        inserter.InsertRecord(New Object() {\"b\", 2})\r\n        inserter.Finish()"
            : "var inserter = dataProvider.Database.CreateTable(\"imported\").GetDynamicInserter(false);\r\n        inserter.SetHeader(new[] { \"name\", \"n\" });\r\n        inserter.InsertRecord(new object[] { \"a\", 1 });\r\n        inserter.InsertRecord(new object[] { \"b\", 2 });\r\n        inserter.Finish();");
        // Replaces the template's only null return. The assertion on PreLoad's result shows that
        // this return belongs to PreLoad, which now yields a PreviewTable with one column.
        Fill(script, IsVB(language) ? "Return Nothing" : "return null;", IsVB(language)
            ? "Return New ApplicationLogic.DatabaseWrapper.TableUtility.PreviewTable(New String() {\"name\"})"
            : "return new ApplicationLogic.DatabaseWrapper.TableUtility.PreviewTable(new[] { \"name\" });");

        Assembly assembly = ScriptCompiler.Compile("import", new[] { script });
        // Each call gets a fresh provider, and both providers share the project's database, which
        // is the only place Run's effect can be seen.
        ScriptCompiler.Invoke(assembly, "Script", "Run", NewProvider<ImportDataProvider>(project));
        var preview = Assert.IsType<PreviewTable>(ScriptCompiler.Invoke(assembly, "Script", "PreLoad", NewProvider<ImportDataProvider>(project)));

        Assert.Equal(new[] { "name" }, preview.ColumnNames);
        Assert.True(project.Database.TableExists("imported"));
        // The column order must follow the header order given to SetHeader.
        Assert.Equal(new[] { "name", "n" }, project.Database.GetTable("imported").GetAllColumns().Select(c => c.GetName()));
        project.Database.Close();
    }

    [Theory]
    [InlineData(SourceCodeLanguage.CSharp)]
    [InlineData(SourceCodeLanguage.VB)]
    public void SwitchScript_EvaluateReturnsVerdictAfterRun(SourceCodeLanguage language)
    {
        using var dir = new TempDir();
        var project = Projects.WithDatabase(dir);
        // The table present exists and absent does not, so the expression put in below holds until
        // present is dropped.
        Projects.AddTable(project, "present", new[] { "a" }, new object[] { 1 });
        var script = new SwitchScript("Main", language);
        // Replaces the template's constant true verdict with a check against the database, reached
        // through the data provider.
        Fill(script, IsVB(language) ? "Return True" : "return true;", IsVB(language)
            ? "Return dataProvider.Database.TableExists(\"present\") AndAlso Not dataProvider.Database.TableExists(\"absent\")"
            : "return dataProvider.Database.TableExists(\"present\") && !dataProvider.Database.TableExists(\"absent\");");

        Assembly assembly = ScriptCompiler.Compile("switch", new[] { script });
        ScriptCompiler.Invoke(assembly, "Script", "Run", NewProvider<CalculationDataProvider>(project));

        // Evaluate reads the database each time it is called. Dropping a table between two calls
        // therefore flips the verdict from true to false without recompiling.
        Assert.Equal(true, ScriptCompiler.Invoke(assembly, "Script", "Evaluate", NewProvider<CalculationDataProvider>(project)));
        project.Database.DropTable("present");
        Assert.Equal(false, ScriptCompiler.Invoke(assembly, "Script", "Evaluate", NewProvider<CalculationDataProvider>(project)));
        project.Database.Close();
    }

    [Theory]
    [InlineData(SourceCodeLanguage.CSharp)]
    [InlineData(SourceCodeLanguage.VB)]
    public void ScriptWithError_ReportsScriptAndLine(SourceCodeLanguage language)
    {
        var script = new CalculationScript("Main", language);
        string marker = IsVB(language) ? "' Your code here" : "// Your code here";
        // The expected line is the 1-based line of the marker, found by counting the pieces of the
        // text before it when split on '\n'. For example, a marker on the third line has two
        // newlines before it, which gives three pieces. The code put in is a single line, so the
        // error stays on that line.
        int line = script.SourceCode[..script.SourceCode.IndexOf(marker)].Split('\n').Length;
        Fill(script, marker, IsVB(language) ? "Dim x As Integer = undefinedName" : "int x = undefinedName;");

        // A compile error surfaces as an OAException whose message names the script and the line.
        var ex = Assert.Throws<OAException>(() => ScriptCompiler.Compile("broken", new[] { script }));

        Assert.Contains($"Script 'Main', line {line}:", ex.Message);
        Assert.Contains("undefinedName", ex.Message);
    }

    [Fact]
    public void ScriptInProjectXml_KeepsSourceAndImports()
    {
        var script = new ExportScript("Main", SourceCodeLanguage.VB);
        // The source is edited, so the round trip must keep text that differs from the template.
        script.SourceCode += "' edited";

        // The list is serialized as List<BaseScript> together with Application.EXTRA_TYPES, and
        // the IsType check below shows that the concrete ExportScript type comes back.
        string xml = XMLFunctions.ObjectToString(new List<BaseScript> { script }, Application.EXTRA_TYPES);
        var loaded = Assert.IsType<ExportScript>(Assert.Single((List<BaseScript>)XMLFunctions.StringToObject(xml, typeof(List<BaseScript>), Application.EXTRA_TYPES)));

        Assert.Equal(script.SourceCode, loaded.SourceCode);
        Assert.Equal(SourceCodeLanguage.VB, loaded.Language);
        // Imports are compared by namespace, in order.
        Assert.Equal(script.ImportReferences.Select(r => r.Namespace), loaded.ImportReferences.Select(r => r.Namespace));
        // A source stored in another form (the original product's encryption) is refused by name.
        Assert.Contains("'Main'", Assert.Throws<OAException>(() => loaded.EncrypredSourceCode = "#encrypted#").Message);
    }
}
