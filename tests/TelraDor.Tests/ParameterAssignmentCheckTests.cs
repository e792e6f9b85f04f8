using System.Text.Json;
using ApplicationLogic.Apps;
using ApplicationLogic.ParameterSignatures;
using ApplicationLogic.Tree;
using TelraDor.Providers;

namespace TelraDor.Tests;

// oax_set_parameters: the check that turns a call into accepted assignments or complaints.
public sealed class ParameterAssignmentCheckTests
{
    // Built through the protected constructors the serializer uses, so no project is needed.
    private sealed class App : CalculationApp { }

    private sealed class Node : AppNodeHandler
    {
        public Node(BaseApp app) => App = app;
    }

    private static ParameterAssignmentCheck Check(string assignmentsJson, params BaseParameterSignature[] signatures)
    {
        var app = new App();
        app.ParameterSignatures.AddRange(signatures);
        var arguments = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>("{\"assignments\":" + assignmentsJson + "}")!;
        var assignments = new OaxToolArguments(arguments, "test").GetObjectList("assignments", 60, ParameterAssignmentCheck.AssignmentFields, true);
        var check = new ParameterAssignmentCheck();
        check.Run(new OaxProjectAccess { Project = null!, Ids = null!, Levels = OaxReleaseLevel.None }, new Node(app), assignments);
        return check;
    }

    [Fact]
    public void A_password_or_a_confidential_parameter_is_left_to_the_user()
    {
        var check = Check("[{\"parameter\":\"pwd\",\"value\":\"x\"},{\"parameter\":\"note\",\"unassign\":true}]",
            new PasswordParameterSignature { Name = "pwd" },
            new ValueListParameterSignature { Name = "note", IsSensible = true });

        Assert.Empty(check.Accepted);
        Assert.Contains("a password", check.Complaints[0]);
        Assert.Contains("confidential", check.Complaints[1]);
        Assert.Equal("password", ParameterAssignmentCheck.WallKindOf(new PasswordParameterSignature()));
    }
}
