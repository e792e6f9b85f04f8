/*
 * Unit tests run ParameterAssignmentCheck without a project. Check builds an empty CalculationApp
 * with the given parameter signatures, wraps a JSON array as the 'assignments' argument, and reads
 * it back through OaxToolArguments with the check's own AssignmentFields. It then runs the check
 * against a node of that app. Each test inspects the two outputs, Accepted and Complaints, and
 * complaints come out in the order of the assignments. The access object carries null project and
 * ids and no release levels, so these tests pass only while the checked paths leave those members
 * unread.
 */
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

    /// <summary>
    /// Handler stub whose only setup is pointing App at the given app, so the check sees exactly
    /// the signatures added in Check.
    /// </summary>
    private sealed class Node : AppNodeHandler
    {
        public Node(BaseApp app) => App = app;
    }

    private static ParameterAssignmentCheck Check(string assignmentsJson, params BaseParameterSignature[] signatures)
    {
        var app = new App();
        app.ParameterSignatures.AddRange(signatures);
        // The array is wrapped in an object so the same argument reader a tool call uses can parse
        // it; a malformed JSON fragment throws here, before the check runs.
        var arguments = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>("{\"assignments\":" + assignmentsJson + "}")!;
        var assignments = new OaxToolArguments(arguments, "test").GetObjectList("assignments", 60, ParameterAssignmentCheck.AssignmentFields, true);
        var check = new ParameterAssignmentCheck();
        check.Run(new OaxProjectAccess { Project = null!, Ids = null!, Levels = OaxReleaseLevel.None }, new Node(app), assignments);
        return check;
    }

    [Fact]
    public void A_valid_unassignment_is_accepted_and_says_it_leaves_a_required_parameter_empty()
    {
        // A date parameter given no value: unassigning is accepted, and LeavesNodeIncomplete
        // records that the parameter is left empty.
        var check = Check("[{\"parameter\":\"cutoff\",\"unassign\":true}]", new DateParameterSignature { Name = "cutoff" });

        Assert.Empty(check.Complaints);
        var accepted = Assert.Single(check.Accepted);
        Assert.Equal(OaxAssignmentMode.Unassign, accepted.Mode);
        Assert.True(accepted.LeavesNodeIncomplete);
    }

    [Fact]
    public void A_value_in_the_parameter_s_own_type_is_accepted_and_one_of_another_type_is_refused()
    {
        // The first value is a string in yyyy-MM-dd form and is converted to a DateTime; the
        // second is a JSON number and yields the only complaint.
        var check = Check("[{\"parameter\":\"cutoff\",\"value\":\"2026-01-31\"},{\"parameter\":\"start\",\"value\":20260131}]",
            new DateParameterSignature { Name = "cutoff" }, new DateParameterSignature { Name = "start" });

        var accepted = Assert.Single(check.Accepted);
        Assert.Equal(new DateTime(2026, 1, 31), accepted.Item.Value);
        Assert.Contains("'start' takes a date written yyyy-MM-dd", Assert.Single(check.Complaints));
    }

    [Fact]
    public void A_wrong_name_too_many_values_and_two_ways_at_once_are_each_refused()
    {
        // One fault per assignment. 'Cutoff' differs from 'cutoff' only in case, so name lookup is
        // case-sensitive. Three values exceed MaxAssignments 2. A value together with unassign is
        // two ways at once.
        var check = Check(
            "[{\"parameter\":\"Cutoff\",\"unassign\":true}," +
            "{\"parameter\":\"keywords\",\"values\":[{\"value\":\"a\"},{\"value\":\"b\"},{\"value\":\"c\"}]}," +
            "{\"parameter\":\"cutoff\",\"value\":\"2026-01-31\",\"unassign\":true}]",
            new DateParameterSignature { Name = "cutoff" },
            new ValueListParameterSignature { Name = "keywords", MaxAssignments = 2 });

        Assert.Empty(check.Accepted);
        Assert.Equal(3, check.Complaints.Count);
        Assert.Contains("'Cutoff' is not a parameter of this node", check.Complaints[0]);
        Assert.Contains("takes at most 2 values", check.Complaints[1]);
        Assert.Contains("EXACTLY ONE", check.Complaints[2]);
    }

    [Fact]
    public void A_password_or_a_confidential_parameter_is_left_to_the_user()
    {
        // Both are refused whether a value is set or unassigned: one because of the password type,
        // the other because of the IsSensible flag. WallKindOf returns 'password' even for a
        // signature with no name.
        var check = Check("[{\"parameter\":\"pwd\",\"value\":\"x\"},{\"parameter\":\"note\",\"unassign\":true}]",
            new PasswordParameterSignature { Name = "pwd" },
            new ValueListParameterSignature { Name = "note", IsSensible = true });

        Assert.Empty(check.Accepted);
        Assert.Contains("a password", check.Complaints[0]);
        Assert.Contains("confidential", check.Complaints[1]);
        Assert.Equal("password", ParameterAssignmentCheck.WallKindOf(new PasswordParameterSignature()));
    }
}
