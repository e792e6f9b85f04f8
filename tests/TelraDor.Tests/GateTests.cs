using TelraDor;

namespace TelraDor.Tests;

// The gates every MCP tool call passes: egress policy, PIN pairing, run-through packages, redaction.
public sealed class GateTests
{
    [Fact]
    public void Egress_policy_parses_both_separators_any_case_and_reports_unknown_tokens()
    {
        var policy = OaxEgressPolicy.Parse("InstanceInfo; appdocs ,Bogus,", out var unknown);

        Assert.True(policy.IsAllowed(OaxDataClass.InstanceInfo));
        Assert.True(policy.IsAllowed(OaxDataClass.AppDocs));
        Assert.False(policy.IsAllowed(OaxDataClass.ProjectData));
        Assert.Equal(["Bogus"], unknown);
        Assert.Equal("AppDocs;InstanceInfo", policy.Describe());
    }

    [Fact]
    public void Egress_policy_from_an_empty_setting_allows_nothing()
    {
        var policy = OaxEgressPolicy.Parse("  ", out var unknown);

        Assert.Empty(unknown);
        Assert.All(Enum.GetValues<OaxDataClass>(), dataClass => Assert.False(policy.IsAllowed(dataClass)));
    }

    [Fact]
    public void Five_wrong_pins_lock_the_gate_until_a_new_pin_is_made()
    {
        var gate = new OaxMcpPinGate();
        var wrong = gate.Pin == "00000" ? "11111" : "00000";

        for (var attempt = 1; attempt < OaxMcpPinGate.MaxAttempts; attempt++)
            Assert.Equal(OaxUnlockStatus.WrongPin, gate.TryUnlock("s1", wrong).Status);
        Assert.Equal(OaxUnlockStatus.Locked, gate.TryUnlock("s1", wrong).Status);

        // Locked: even the right PIN is not checked any more.
        Assert.Equal(OaxUnlockStatus.Locked, gate.TryUnlock("s1", gate.Pin).Status);
        Assert.False(gate.IsSessionUnlocked("s1"));

        gate.Regenerate();
        Assert.True(gate.TryUnlock("s1", " " + gate.Pin + " ").IsUnlocked);
    }

    [Fact]
    public void Only_one_session_holds_the_pairing_and_a_missing_pin_costs_no_attempt()
    {
        var gate = new OaxMcpPinGate();

        Assert.Equal(OaxUnlockStatus.PinMissing, gate.TryUnlock("s1", "").Status);
        Assert.Equal(OaxMcpPinGate.MaxAttempts, gate.AttemptsLeft);

        Assert.True(gate.TryUnlock("s1", gate.Pin).IsUnlocked);
        Assert.Equal(OaxUnlockStatus.InstanceBusy, gate.TryUnlock("s2", gate.Pin).Status);
        Assert.False(gate.IsSessionUnlocked("s2"));

        gate.ForgetSession("s1");
        Assert.True(gate.TryUnlock("s2", gate.Pin).IsUnlocked);
    }

    [Fact]
    public void A_run_through_package_approves_its_steps_then_asks_the_package_question()
    {
        var mode = new OaxRunThroughMode();
        var levels = OaxReleaseLevel.NodeNames | OaxReleaseLevel.ParameterValues;
        Assert.True(mode.SwitchOn("s1", levels, 2));

        var first = mode.Decide("s1", OaxApprovalKind.SetParameters, levels);
        var second = mode.Decide("s1", OaxApprovalKind.RenameNode, levels);
        Assert.Equal((OaxRunThroughVerdict.Approve, 1, 2), (first.Verdict, first.Step, first.PackageSize));
        Assert.Equal((OaxRunThroughVerdict.Approve, 2), (second.Verdict, second.Step));

        var full = mode.Decide("s1", OaxApprovalKind.MoveNode, levels);
        Assert.Equal(OaxRunThroughVerdict.PackageUsedUp, full.Verdict);
        Assert.Equal(OaxRunThroughVerdict.AskPackageQuestion, mode.Decide("s1", OaxApprovalKind.MoveNode, levels).Verdict);

        Assert.True(mode.AcceptPackage(full.Generation, OaxApprovalKind.MoveNode, out var step, out var size));
        Assert.Equal((1, 2), (step, size));
        // A second accept finds the package open, with no question waiting.
        Assert.False(mode.AcceptPackage(full.Generation, OaxApprovalKind.MoveNode, out _, out _));
        Assert.Equal(1, mode.Describe().Used);
    }

    [Fact]
    public void Run_through_mode_counts_nothing_for_other_sessions_or_always_asked_kinds_and_ends_on_new_levels()
    {
        var mode = new OaxRunThroughMode();
        var levels = OaxReleaseLevel.StatisticValues;
        mode.SwitchOn("s1", levels, 5);

        Assert.Equal(OaxRunThroughVerdict.NotInMode, mode.Decide("s2", OaxApprovalKind.SetFilter, levels).Verdict);
        Assert.Equal(OaxRunThroughVerdict.NotInMode, mode.Decide("s1", OaxApprovalKind.ReadColumnStatistics, levels).Verdict);
        Assert.Equal(OaxRunThroughVerdict.NotInMode, mode.Decide("s1", OaxApprovalKind.ReadAppSource, levels).Verdict);
        Assert.Equal(0, mode.Describe().Used);

        var ended = mode.Decide("s1", OaxApprovalKind.SetFilter, levels | OaxReleaseLevel.Execution);
        Assert.Equal((OaxRunThroughVerdict.Ended, OaxRunThroughEndReason.LevelsChanged), (ended.Verdict, ended.Reason));
        Assert.False(mode.Describe().IsOn);
    }

    [Fact]
    public void The_redactor_masks_secrets_paths_and_the_machine_name()
    {
        var machine = Environment.MachineName;
        var token = new string('t', 500);
        var payload = "{\"token\":\"" + token + "\",\"password\":\"hunter2\",\"file\":\"C:\\\\Users\\\\anna\\\\report.xlsx\",\"note\":\"api_key=abc123; url ftp://anna:geheim@host/x on "
                      + machine + "\"}";

        var masked = OaxRedactor.MaskIdentifiers(payload)!;

        Assert.DoesNotContain("hunter2", masked);
        Assert.DoesNotContain(token, masked);
        Assert.DoesNotContain("abc123", masked);
        Assert.DoesNotContain("geheim", masked);
        Assert.DoesNotContain("anna\\\\report", masked);
        Assert.Contains("\"password\":\"<secret>\"", masked);
        Assert.Contains("<path>", masked);
        if (machine.Length >= 3)
            Assert.Contains("<machine>", masked);
    }

    [Fact]
    public void Sanitize_drops_control_characters_and_cuts_long_values_and_paths_keep_their_file_name()
    {
        Assert.Equal("a b\nc", OaxRedactor.Sanitize("a\tb\nc\u0007"));
        var cut = OaxRedactor.Sanitize(new string('x', 50), 10)!;
        Assert.StartsWith("xxxxxxxxxx", cut);
        Assert.True(cut.Length < 50);
        Assert.Equal("report.xlsx", OaxRedactor.FileNameOnly(Path.Combine(Path.GetTempPath(), "anna", "report.xlsx")));
    }
}
