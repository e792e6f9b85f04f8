/*
 * Tests of the binding checks on a LicenseFile. WithBindings makes a new licence holding only the
 * given bindings. CheckBindings returns true when they pass, and false with the names of the
 * failed checks listed in BindingCheckErrors. Bindings built from the current environment give one
 * licence that matches this user, machine and domain, and one that does not. Off Windows, the
 * hardware and registry checks are expected to throw or fail.
 */
using dorlaVik;

namespace dorlaVik.Tests;

public class BindingTests
{
    static LicenseFile WithBindings(params LicenseBinding[] paBindings)
    {
        LicenseFile oLicence = LicenseFile.CreateNew();
        oLicence.LicenseBindings.AddRange(paBindings);
        return oLicence;
    }

    [Fact]
    public void UserMachineDomainBindings_PassHere_ForeignFails()
    {
        // Binding values are comma lists, and one matching entry suffices: the user list names
        // someone else first. User and machine are given lowercased, so the check accepts the
        // lowercased form; the domain is given as is.
        LicenseFile oHere = WithBindings(
            new LicenseBindingString("WindowsUserName", "someone," + Environment.UserName.ToLower()),
            new LicenseBindingString("MachineName", Environment.MachineName.ToLower()),
            new LicenseBindingString("Domain", Environment.UserDomainName));
        Assert.True(oHere.CheckBindings());
        Assert.Empty(oHere.BindingCheckErrors);

        // Every entry misses. The machine list holds another name plus the real name with an extra
        // character, so an entry must match whole, not as a prefix.
        LicenseFile oForeign = WithBindings(
            new LicenseBindingString("WindowsUserName", "someone"),
            new LicenseBindingString("MachineName", "other-pc," + Environment.MachineName + "x"),
            new LicenseBindingString("Domain", "FOREIGN"));
        Assert.False(oForeign.CheckBindings());
        // Failures are reported in the order domain, machine, user, not in the order the bindings
        // were added.
        Assert.Equal(new[] { "CheckDomain", "CheckMachineName", "CheckWinUser" }, oForeign.BindingCheckErrors);
    }

    [Fact]
    public void NoBindings_Pass()
    {
        // With nothing to check, CheckBindings returns true.
        Assert.True(WithBindings().CheckBindings());
    }

    [Fact]
    public void WindowsOnlyChecks_OnThisPlatform()
    {
        // The assertions below hold only off Windows; on Windows the test passes without checking
        // anything.
        if (OperatingSystem.IsWindows())
            return;

        // MAC and drive checks ask WMI (System.Management), which exists only on Windows.
        Assert.Throws<PlatformNotSupportedException>(() => WithBindings(new LicenseBindingString("MAC", "00-11-22-33-44-55")).CheckBindings());
        Assert.Throws<PlatformNotSupportedException>(() => WithBindings(new LicenseBindingString("DriveSignature", "SERIAL1,12345")).CheckBindings());

        // A drive binding without exactly two parts fails before WMI is asked.
        LicenseFile oBadDrive = WithBindings(new LicenseBindingString("DriveSignature", "SERIAL1"));
        Assert.False(oBadDrive.CheckBindings());
        Assert.Equal(new[] { "CheckHardDriveID" }, oBadDrive.BindingCheckErrors);

        // The first-start date lives in the Windows registry; elsewhere the read fails as "changed".
        var oEx = Assert.Throws<Exception>(() => LicenseFile.CreateNew().GetFirstStartupDate());
        Assert.Equal("Error: Registry has been changed!", oEx.Message);
    }
}
