using System.Diagnostics;
using System.Text.Json;
using System.Text.Json.Serialization;
using dorvitec.SylaNo.Logging;

namespace dorvitec.SylaNo.Instances;

/// <summary>
/// File based registry of the server instances on this computer.
///
/// <para>
/// A running instance publishes one JSON descriptor per process into a
/// shared directory. Other processes ask for the list and read the
/// descriptor of the instance they want to reach.
/// </para>
///
/// <para>
/// The registry does not know anything about transports or about the
/// services inside the instance. It only stores what the instance reports
/// and it removes the descriptors of processes that are no longer alive.
/// </para>
/// </summary>
public sealed class McpInstanceRegistry
{
    /// <summary>
    /// File name suffix shared by all descriptors. Listing filters by this suffix.
    /// </summary>
    private const string FileExtension = ".mcpinstance.json";

    /// <summary>
    /// WhenWritingNull is not applied, so null members are written out as JSON null. Reading uses
    /// the same options, so both sides see the same shape.
    /// </summary>
    private static readonly JsonSerializerOptions SerializerOptions = new()
    {
        WriteIndented = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.Never
    };

    private readonly string _directory;
    private readonly IMcpLog _log;
    private string? _ownFilePath;

    public McpInstanceRegistry( string directory, IMcpLog? log = null )
    {
        if( string.IsNullOrWhiteSpace( directory ) )
        {
            throw new ArgumentException( "Directory must not be empty.", nameof( directory ) );
        }

        _directory = directory;
        _log = log ?? NullMcpLog.Instance;
    }

    public string Directory => _directory;

    /// <summary>
    /// Publishes the descriptor of a running instance. If the instance
    /// publishes again, the previous descriptor of the same process is replaced.
    /// </summary>
    public void Publish( McpInstanceDescriptor descriptor )
    {
        ArgumentNullException.ThrowIfNull( descriptor );

        EnsureDirectoryExists();

        // The path is fixed by the first Publish and stays until Withdraw clears it. Later
        // publishes overwrite that file even if descriptor.ProcessId differs.
        if( _ownFilePath is null )
        {
            _ownFilePath = Path.Combine( _directory, $"{descriptor.ProcessId}{FileExtension}" );
        }

        string json = JsonSerializer.Serialize( descriptor, SerializerOptions );
        // WriteAllText truncates and rewrites the whole file, which is how a republish replaces
        // the previous descriptor.
        File.WriteAllText( _ownFilePath, json );
    }

    /// <summary>
    /// Removes the descriptor of this process from the registry - typically
    /// when the instance stops.
    /// </summary>
    public void Withdraw()
    {
        if( _ownFilePath is null )
        {
            return;
        }

        try
        {
            if( File.Exists( _ownFilePath ) )
            {
                File.Delete( _ownFilePath );
            }
        }
        catch( Exception ex )
        {
            _log.Warn( $"Could not remove instance descriptor '{_ownFilePath}'.", ex );
        }
        finally
        {
            // The path is cleared even when the delete failed, so the next Publish computes it
            // again. A file left behind is removed by List once its process is gone.
            _ownFilePath = null;
        }
    }

    /// <summary>
    /// Lists the running instances on this computer. Descriptors pointing to
    /// processes that are no longer alive do not appear in the result and are
    /// removed when <paramref name="removeOrphans"/> is set.
    /// </summary>
    public IReadOnlyList<McpInstanceDescriptor> List( bool removeOrphans = true )
    {
        List<McpInstanceDescriptor> result = [];

        // No directory means nothing was ever published. Return an empty list rather than let
        // EnumerateFiles throw.
        if( !System.IO.Directory.Exists( _directory ) )
        {
            return result;
        }

        foreach( string file in System.IO.Directory.EnumerateFiles( _directory, $"*{FileExtension}" ) )
        {
            McpInstanceDescriptor? descriptor = ReadDescriptor( file );
            // Unreadable or null descriptors are skipped but kept on disk. They are not treated as
            // orphans.
            if( descriptor is null )
            {
                continue;
            }

            // Only descriptors of instances on this computer are considered.
            if( !string.Equals( descriptor.MachineName, Environment.MachineName, StringComparison.OrdinalIgnoreCase ) )
            {
                // Descriptors from another machine are skipped and never deleted, since their PID
                // cannot be checked here.
                continue;
            }

            if( !IsProcessAlive( descriptor.ProcessId, descriptor.ProcessName ) )
            {
                if( removeOrphans )
                {
                    TryDelete( file );
                }
                continue;
            }

            result.Add( descriptor );
        }

        return result;
    }

    private void TryDelete( string file )
    {
        try
        {
            File.Delete( file );
        }
        catch( Exception ex )
        {
            _log.Warn( $"Could not remove stale instance descriptor '{file}'.", ex );
        }
    }

    private McpInstanceDescriptor? ReadDescriptor( string file )
    {
        try
        {
            string json = File.ReadAllText( file );
            return JsonSerializer.Deserialize<McpInstanceDescriptor>( json, SerializerOptions );
        }
        catch( Exception ex )
        {
            _log.Warn( $"Ignoring unreadable instance descriptor '{file}'.", ex );
            return null;
        }
    }

    private static bool IsProcessAlive( int pid, string expectedName )
    {
        // Zero and negative ids never count as a live instance.
        if( pid <= 0 )
        {
            return false;
        }

        // An empty expectedName skips the image-name check, so only the PID decides.
        try
        {
            using Process p = Process.GetProcessById( pid );

            // Guard against PID reuse: a new process with a different image
            // name is not our instance.
            if( !string.IsNullOrEmpty( expectedName )
                && !string.Equals( p.ProcessName, expectedName, StringComparison.OrdinalIgnoreCase ) )
            {
                return false;
            }

            return !p.HasExited;
        }
        catch
        {
            // A missing PID and a process that cannot be inspected both end here. Either way List
            // treats the descriptor as orphaned and may delete it.
            return false;
        }
    }

    private void EnsureDirectoryExists()
    {
        System.IO.Directory.CreateDirectory( _directory );
    }
}
