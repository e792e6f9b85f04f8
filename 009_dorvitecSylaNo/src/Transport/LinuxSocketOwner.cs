using System.Diagnostics;
using System.Globalization;

namespace dorvitec.SylaNo.Transport;

/// <summary>
/// Finds the process on the other end of a loopback connection on Linux: the socket whose local
/// port is the client's port and whose remote port is the listener's, and the process that holds
/// it open. Null where it cannot be told, for example a process of another user.
/// </summary>
internal static class LinuxSocketOwner
{
    private static readonly string[] Tables = ["/proc/net/tcp", "/proc/net/tcp6"];

    public static int? FindProcessId(int clientPort, int listenerPort)
    {
        try
        {
            string? inode = FindInode(clientPort, listenerPort);
            return inode is null ? null : FindOwner("socket:[" + inode + "]");
        }
        catch (Exception)
        {
            return null;
        }
    }

    public static string? ProcessName(int? processId)
    {
        if (processId is null)
        {
            return null;
        }

        try
        {
            using Process process = Process.GetProcessById(processId.Value);
            return process.ProcessName;
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static string? FindInode(int clientPort, int listenerPort)
    {
        foreach (string table in Tables)
        {
            if (!File.Exists(table))
            {
                continue;
            }

            // sl local_address rem_address st tx:rx tr:when retrnsmt uid timeout inode ...
            foreach (string line in File.ReadLines(table).Skip(1))
            {
                string[] fields = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length > 9
                    && PortOf(fields[1]) == clientPort
                    && PortOf(fields[2]) == listenerPort
                    && fields[9] != "0")
                {
                    return fields[9];
                }
            }
        }

        return null;
    }

    private static int PortOf(string address)
    {
        int colon = address.LastIndexOf(':');
        return colon < 0 ? -1 : int.Parse(address.AsSpan(colon + 1), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
    }

    private static int? FindOwner(string link)
    {
        foreach (string directory in Directory.EnumerateDirectories("/proc"))
        {
            if (!int.TryParse(Path.GetFileName(directory), out int pid))
            {
                continue;
            }

            try
            {
                foreach (string fd in Directory.EnumerateFileSystemEntries(Path.Combine(directory, "fd")))
                {
                    if (string.Equals(new FileInfo(fd).LinkTarget, link, StringComparison.Ordinal))
                    {
                        return pid;
                    }
                }
            }
            catch (Exception)
            {
                // A process that ended or belongs to someone else: not ours to read.
            }
        }

        return null;
    }
}
