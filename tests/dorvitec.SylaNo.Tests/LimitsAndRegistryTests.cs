/*
 * Checks two hosting pieces through their public behaviour. The first test covers the strict
 * limits preset: it must pass its own validation, render a fixed summary, and be rejected once any
 * single bound is broken. The second covers the instance registry, which keeps descriptors as JSON
 * files in a directory. Listing returns only live entries, deletes files of dead processes on this
 * machine and leaves another machine's file on disk. The registry test runs in a fresh temp
 * directory that the finally block deletes whatever the outcome.
 */
using System.Diagnostics;
using dorvitec.SylaNo.Hosting;
using dorvitec.SylaNo.Instances;

namespace dorvitec.SylaNo.Tests;

public class LimitsAndRegistryTests
{
    [Fact]
    public void Strict_IsValid_AndValidateRefusesEachBrokenBound()
    {
        // Validate must not throw on the preset. The ToString text pins every default, so changing
        // any Strict value means changing this expected string too.
        McpLimits.Strict.Validate();
        Assert.Equal(
            "sessions=4, queue=8, calls/min=60, request<=262144B, response<=1048576B, timeout=15s, keep alive=60s x3",
            McpLimits.Strict.ToString());

        // Each entry is a with-copy that breaks exactly one bound of the preset, so each throw can
        // only come from that bound; 1023 bytes is refused for both the request and the response
        // size.
        McpLimits[] broken =
        [
            McpLimits.Strict with { MaxSessions = 0 },
            McpLimits.Strict with { MaxQueuedCalls = 0 },
            McpLimits.Strict with { MaxCallsPerMinute = 0 },
            McpLimits.Strict with { MaxRequestBytes = 1023 },
            McpLimits.Strict with { MaxResponseBytes = 1023 },
            McpLimits.Strict with { CallTimeout = TimeSpan.Zero },
            McpLimits.Strict with { MaxMissedPings = 0 },
        ];
        foreach (McpLimits limits in broken)
        {
            Assert.Throws<ArgumentOutOfRangeException>(limits.Validate);
        }

        // Missed pings only count while keep alive is on.
        McpLimits noKeepAlive = McpLimits.Strict with { KeepAlivePingInterval = TimeSpan.Zero, MaxMissedPings = 0 };
        // With the ping interval at zero, a MaxMissedPings of zero passes validation, and the
        // summary replaces the interval and count with "off".
        noKeepAlive.Validate();
        Assert.EndsWith("keep alive=off", noKeepAlive.ToString());
    }

    [Fact]
    public void Registry_PublishListWithdraw_AndOrphansAreRemoved()
    {
        // A unique directory per run keeps other tests and files left over from earlier runs out
        // of the listing.
        string dir = Path.Combine(Path.GetTempPath(), "sylano-" + Guid.NewGuid().ToString("N"));
        try
        {
            var registry = new McpInstanceRegistry(dir);
            Assert.Empty(registry.List());

            using Process self = Process.GetCurrentProcess();
            // Both descriptors share this process id, and the files are named after the process
            // id, so the second Publish overwrites the first and only the 5001 endpoint is listed
            // below.
            registry.Publish(new McpInstanceDescriptor
            {
                Endpoint = "127.0.0.1:5000",
                ProcessId = self.Id,
                ProcessName = self.ProcessName,
                MachineName = Environment.MachineName,
                StartedUtc = DateTime.UtcNow,
            });
            registry.Publish(new McpInstanceDescriptor
            {
                Endpoint = "127.0.0.1:5001",
                ProcessId = self.Id,
                ProcessName = self.ProcessName,
                MachineName = Environment.MachineName,
            });

            // A dead process of this machine is an orphan; another machine's entry is kept on disk.
            var other = new McpInstanceRegistry(dir);
            // int.MaxValue is expected to match no running process, so List treats this local
            // entry as dead and deletes its file.
            other.Publish(new McpInstanceDescriptor { ProcessId = int.MaxValue, MachineName = Environment.MachineName });
            // Written by hand instead of through Publish, this file names another machine, so its
            // process cannot be checked here; List must skip it without deleting it.
            File.WriteAllText(Path.Combine(dir, "1.mcpinstance.json"), "{\"ProcessId\":1,\"MachineName\":\"elsewhere\"}");

            // Orphan removal happens as part of List, which is why the file checks come after this
            // call.
            McpInstanceDescriptor listed = Assert.Single(registry.List());
            Assert.Equal("127.0.0.1:5001", listed.Endpoint);
            Assert.False(File.Exists(Path.Combine(dir, $"{int.MaxValue}.mcpinstance.json")));
            Assert.True(File.Exists(Path.Combine(dir, "1.mcpinstance.json")));

            // Withdraw removes only this registry's own file; the other machine's file is still
            // there but is still not listed.
            registry.Withdraw();
            Assert.Empty(registry.List());
        }
        finally
        {
            Directory.Delete(dir, recursive: true);
        }
    }
}
