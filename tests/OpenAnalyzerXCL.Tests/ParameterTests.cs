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
/// execute's -parN assignment (ExecuteProject: the ParameterArgsWrapper Main builds, then the
/// signature's IAssignableFromString) and the parameters mode (ProjectHelper).
/// </summary>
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
        new ValueAssignment(password, project).DataObject.Value = "secret";
        foreach (string name in new[] { "amount", "regions", "from", "pw", "chart" })
        {
            project.AddProjectParameter(new ParameterReference("imp", name));
        }
        return project;
    }

    /// <summary>What ExecuteProject does with the wrapper of -parN (after its own checks).</summary>
    private static List<object> Assign(Project project, int p, ParameterArgsWrapper w)
    {
        BaseParameterSignature sig = project.ProjectParameters[p].GetParameterSignature(project);
        var item = (IAssignableFromString)sig;
        sig.RemoveAllAssignments();
        CultureInfo formatCult = w.Culture ?? CultureInfo.CurrentCulture;
        if (w.IsList && !string.IsNullOrWhiteSpace(w.DateTimeParseFormat)) { item.AssignFromStringListParseExact(w.ArgValueString, w.ListDelimiter, project, formatCult, w.DateTimeParseFormat); }
        else if (w.IsList) { item.AssignFromStringList(w.ArgValueString, w.ListDelimiter, project, w.Culture); }
        else if (!string.IsNullOrWhiteSpace(w.DateTimeParseFormat)) { item.AssignFromStringParseExact(w.ArgValueString, project, formatCult, w.DateTimeParseFormat); }
        else { item.AssignFromString(w.ArgValueString, project, w.Culture); }
        return sig.Assignments.Select(a => a.DataObject.Value).ToList();
    }

    [Fact]
    public void Execute_AssignsSingleListCultureAndDateFormatValues()
    {
        using var dir = new TempDir();
        Project project = WithParameters(dir);

        Assert.Equal([1234.5m], Assign(project, 0, new ParameterArgsWrapper("1.234,5") { Culture = CultureInfo.GetCultureInfo("de-DE") }));
        Assert.Equal(["North", "South"], Assign(project, 1, new ParameterArgsWrapper("North|South") { IsList = true, ListDelimiter = "|" }));
        Assert.Equal([new DateTime(2024, 1, 31)], Assign(project, 2, new ParameterArgsWrapper("31/01/2024") { DateTimeParseFormat = "dd/MM/yyyy", Culture = CultureInfo.InvariantCulture }));
        // a new value replaces what the project held
        Assert.Equal([7m], Assign(project, 0, new ParameterArgsWrapper("7")));
    }

    [Fact]
    public void Execute_RefusesBadValuesWithTheirMessages()
    {
        using var dir = new TempDir();
        Project project = WithParameters(dir);
        var errors = Application.LanguageHandler.AllText.Messages.Errors;

        Assert.Equal(string.Format(errors.T1_DataObjectInvalidValue, "abc"),
            Assert.Throws<OAException>(() => Assign(project, 0, new ParameterArgsWrapper("abc"))).Message);
        Assert.Equal(string.Format(errors.T1_DataObjectInvalidValue, "2024-01-31"),
            Assert.Throws<OAException>(() => Assign(project, 2, new ParameterArgsWrapper("2024-01-31") { DateTimeParseFormat = "dd.MM.yyyy", Culture = CultureInfo.InvariantCulture })).Message);
        Assert.Equal(errors.T_ParameterListDelimiterEmpty,
            Assert.Throws<OAException>(() => Assign(project, 1, new ParameterArgsWrapper("a") { IsList = true, ListDelimiter = "" })).Message);
        Assert.Empty(project.ProjectParameters[0].GetParameterSignature(project).Assignments);
    }

    [Fact]
    public void Parameters_CommandTemplateAndCsv_ListEveryParameterAndReassignTheirValues()
    {
        using var dir = new TempDir();
        Project project = WithParameters(dir);
        Assign(project, 0, new ParameterArgsWrapper("12.5") { Culture = CultureInfo.InvariantCulture });
        Assign(project, 1, new ParameterArgsWrapper("a;b") { IsList = true });
        Assign(project, 2, new ParameterArgsWrapper("2024-01-31 08:15:00") { DateTimeParseFormat = "yyyy-MM-dd HH:mm:ss", Culture = CultureInfo.InvariantCulture });
        var before = Enumerable.Range(0, 3).Select(i => project.ProjectParameters[i].GetParameterSignature(project).Assignments.Select(a => a.DataObject.Value).ToList()).ToList();

        Dictionary<string, object> content = ProjectHelper.GetProjectParameterInfoContent(project, ";", true, false);

        var cmdTemp = Assert.IsType<List<string>>(content["cmdTemp"]);
        Assert.Contains(cmdTemp, line => line.StartsWith("# -par0 | amount | Amount | Number") && line.EndsWith("in EUR"));
        Assert.Contains(cmdTemp, line => line.StartsWith("# -par4 | chart") && line.Contains("not settable"));
        string command = cmdTemp[^1];
        Assert.StartsWith("OpenAnalyzerXCL execute -p \"" + project.ProjectSaveFilePath + "\"", command);
        Assert.DoesNotContain("-par3", command);
        Assert.DoesNotContain("-par4", command);

        var csv = Assert.IsType<List<string>>(content["parameters"]);
        Assert.Equal(6, csv.Count);
        Assert.Equal("1;regions;regions;Text;True;False;True;;\"a;b\";", csv[2]);
        Assert.DoesNotContain(csv.Concat(cmdTemp), line => line.Contains("secret"));
        Assert.False(ProjectHelper.GetProjectParameterInfoContent(project, ";", false, false).ContainsKey("parameters"));

        // the template's values, given back as -parN arguments, assign the same values
        var args = Regex.Matches(command, "-par(\\d+)(L|fr)? \"([^\"]*)\"").ToList();
        for (int i = 0; i < 3; i++)
        {
            var w = new ParameterArgsWrapper(args.First(m => m.Groups[1].Value == i.ToString() && m.Groups[2].Value != "fr").Groups[3].Value)
            {
                IsList = args.Any(m => m.Groups[1].Value == i.ToString() && m.Groups[2].Value == "L"),
                DateTimeParseFormat = args.FirstOrDefault(m => m.Groups[1].Value == i.ToString() && m.Groups[2].Value == "fr")?.Groups[3].Value,
            };
            Assert.Equal(before[i], Assign(project, i, w));
        }
    }
}
