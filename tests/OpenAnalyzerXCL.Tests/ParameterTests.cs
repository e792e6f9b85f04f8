/*
 * Feeds -parN values into the program's ExecuteProject and writes the parameters outputs through
 * GetProjectParameters, on a project whose import node publishes five parameters. N is the
 * position in which a parameter was added as a project parameter, and Values reads back what
 * parameter N holds. Every run fails because the licence refuses the import, but values are
 * assigned before the run starts, and bad values are refused before it.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using ApplicationLogic;
using ApplicationLogic.Apps;
using ApplicationLogic.Assignments;
using ApplicationLogic.Exceptions;
using ApplicationLogic.Helper;
using ApplicationLogic.ParameterSignatures;
using ApplicationLogic.Tree;

namespace OpenAnalyzerXCL.Tests;

/// <summary>
/// execute's -parN assignment (the program's ExecuteProject with the wrappers Main builds) and the
/// parameters mode (GetProjectParameters).
/// </summary>
[Collection(nameof(Cli))]
public class ParameterTests
{
    /// <summary>par0 number, par1 text list, par2 date, par3 password, par4 chart.</summary>
    private static Project WithParameters(TempDir dir)
    {
        Project project = CliFixture.ProjectWithDatabase(dir);
        AppNodeHandler node = CliFixture.AddNode<ImportApp>(project, project.RootNode, "imp");
        var password = new PasswordParameterSignature { Name = "pw" };
        node.App.ParameterSignatures.AddRange(new BaseParameterSignature[]
        {
            new NumberParameterSignature { Name = "amount", DisplayName = "Amount", Description = "in EUR" },
            new TextParameterSignature { Name = "regions", IsArray = true, MaxAssignments = 5 },
            new DateParameterSignature { Name = "from", IsOptional = true },
            password,
            new ChartParameterSignature { Name = "chart" },
        });
        // Gives the password a stored value; the outputs checked below must never contain it.
        new ValueAssignment(password, project).DataObject.Value = "secret";
        // This order fixes the indexes: amount is 0, regions 1, from 2, pw 3, chart 4.
        foreach (string name in new[] { "amount", "regions", "from", "pw", "chart" })
        {
            project.AddProjectParameter(new ParameterReference("imp", name));
        }
        return project;
    }

    /// <summary>execute with these -parN wrappers; the import is refused by the licence, so the run fails.</summary>
    private static void Execute(Project project, params (int P, ParameterArgsWrapper W)[] pars)
    {
        Cli.Service(false);
        // The wrappers are keyed by index; a repeated index makes ToDictionary throw.
        Assert.False((bool)Cli.Call("ExecuteProject", project, new SortedDictionary<int, ParameterArgsWrapper>(pars.ToDictionary(x => x.P, x => x.W)))!);
    }

    private static List<object> Values(Project project, int p) =>
        project.ProjectParameters[p].GetParameterSignature(project).Assignments.Select(a => a.DataObject.Value).ToList();

    [Fact]
    public void Execute_AssignsSingleListCultureAndDateFormatValues()
    {
        using var dir = new TempDir();
        Project project = WithParameters(dir);

        // "1.234,5" read with de-DE gives 1234.5, "North|South" splits on the pipe into two
        // values, and the date string is parsed with its explicit format; index 9 matches no
        // parameter and does not stop the call.
        Execute(project,
            (0, new ParameterArgsWrapper("1.234,5") { Culture = CultureInfo.GetCultureInfo("de-DE") }),
            (1, new ParameterArgsWrapper("North|South") { IsList = true, ListDelimiter = "|" }),
            (2, new ParameterArgsWrapper("31/01/2024") { DateTimeParseFormat = "dd/MM/yyyy", Culture = CultureInfo.InvariantCulture }),
            (9, new ParameterArgsWrapper("unknown index: only reported")));
        Assert.Equal([1234.5m], Values(project, 0));
        Assert.Equal(["North", "South"], Values(project, 1));
        Assert.Equal([new DateTime(2024, 1, 31)], Values(project, 2));

        // a new value replaces what the project held; parameters not given keep theirs
        Execute(project, (0, new ParameterArgsWrapper("7")));
        Assert.Equal([7m], Values(project, 0));
        Assert.Equal(["North", "South"], Values(project, 1));
    }

    [Fact]
    public void Execute_RefusesBadValuesWithTheirMessages_BeforeTheRun()
    {
        using var dir = new TempDir();
        Project project = WithParameters(dir);
        var errors = Application.LanguageHandler.AllText.Messages.Errors;

        // A number that does not parse is refused with the invalid value message naming the raw
        // text.
        Assert.Equal(string.Format(errors.T1_DataObjectInvalidValue, "abc"),
            Assert.Throws<OAException>(() => Execute(project, (0, new ParameterArgsWrapper("abc")))).Message);
        // A date is refused when it does not match the given format, here dashes against
        // dd.MM.yyyy.
        Assert.Equal(string.Format(errors.T1_DataObjectInvalidValue, "2024-01-31"),
            Assert.Throws<OAException>(() => Execute(project, (2, new ParameterArgsWrapper("2024-01-31") { DateTimeParseFormat = "dd.MM.yyyy" }))).Message);
        // Still not executed: the refusal came before the run started.
        Assert.Equal(BaseApp.Status.NotExecuted, project.GetAppNode("imp").App.ExecutionStatus);
    }

    [Fact]
    public void Parameters_WritesCommandTemplateAndCsv_WhoseValuesReassignTheSame()
    {
        using var dir = new TempDir();
        Project project = WithParameters(dir);
        Execute(project,
            (0, new ParameterArgsWrapper("12.5") { Culture = CultureInfo.InvariantCulture }),
            (1, new ParameterArgsWrapper("a;b") { IsList = true }),
            (2, new ParameterArgsWrapper("2024-01-31 08:15:00") { DateTimeParseFormat = "yyyy-MM-dd HH:mm:ss", Culture = CultureInfo.InvariantCulture }));
        var before = Enumerable.Range(0, 3).Select(i => Values(project, i)).ToList();

        Cli.Service(true);
        Cli.Call("GetProjectParameters", project);

        string[] cmdTemp = File.ReadAllLines(Path.Combine(dir.Path, "cmdTemp_proj.txt"));
        // Each parameter gets a comment line with index, name, display name and type, ending with
        // its description.
        Assert.Contains(cmdTemp, line => line.StartsWith("# -par0 | amount | Amount | Number") && line.EndsWith("in EUR"));
        Assert.Contains(cmdTemp, line => line.StartsWith("# -par4 | chart") && line.Contains("not settable"));
        // The last line holds the ready command.
        string command = cmdTemp[^1];
        Assert.StartsWith("OpenAnalyzerXCL execute -p \"" + project.ProjectSaveFilePath + "\"", command);
        // Neither the password nor the chart appears as an argument.
        Assert.DoesNotContain("-par3", command);
        Assert.DoesNotContain("-par4", command);

        string csvPath = Path.Combine(dir.Path, "parameters.csv");
        string[] csv = File.ReadAllLines(csvPath);
        // A header line and one line per parameter.
        Assert.Equal(6, csv.Length);
        // csv[2] is index 1: the display name column repeats the name because none was set, and
        // the list value is quoted because it contains the separator.
        Assert.Equal("1;regions;regions;Text;True;False;True;;\"a;b\";", csv[2]);
        Assert.DoesNotContain(csv.Concat(cmdTemp), line => line.Contains("secret"));

        // without -service only the template is written
        File.Delete(csvPath);
        Cli.Service(false);
        Cli.Call("GetProjectParameters", project);
        Assert.False(File.Exists(csvPath));

        // the template's values, given back as -parN arguments, assign the same values
        var args = Regex.Matches(command, "-par(\\d+)(L|fr)? \"([^\"]*)\"").ToList();
        string? Arg(int i, string suffix) => args.FirstOrDefault(m => m.Groups[1].Value == i.ToString() && m.Groups[2].Value == suffix)?.Groups[3].Value;
        // Takes the plain or L value, marks it as a list when the L form exists, and uses the fr
        // value, if any, as the date format.
        Execute(project, Enumerable.Range(0, 3).Select(i => (i, new ParameterArgsWrapper((Arg(i, "") ?? Arg(i, "L"))!) { IsList = Arg(i, "L") != null, DateTimeParseFormat = Arg(i, "fr")! })).ToArray());
        Assert.Equal(before, Enumerable.Range(0, 3).Select(i => Values(project, i)));
    }
}
