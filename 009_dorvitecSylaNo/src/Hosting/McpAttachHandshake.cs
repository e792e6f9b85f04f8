using System.Text;
using dorvitec.SylaNo.Logging;
using dorvitec.SylaNo.Service;
using dorvitec.SylaNo.Transport;

namespace dorvitec.SylaNo.Hosting;

/// <summary>
/// Reads the first line of an accepted connection and decides what it is.
///
/// <para>
/// One transport carries the MCP client and the service attachments side by
/// side. A connection opens with the frame it speaks - JSON-RPC, or a service
/// attach frame - and that first line decides. A line that is not a frame is
/// handed on unchanged in front of the rest of the stream.
/// </para>
/// </summary>
internal static class McpAttachHandshake
{
    private static readonly UTF8Encoding Utf8NoBom = new( encoderShouldEmitUTF8Identifier: false );

    public static async Task<McpAttachResult> ReadAsync(
        System.IO.Stream stream,
        IMcpServiceAttachSource? source,
        CancellationToken ct )
    {
        string? line;
        try
        {
            // An InvalidDataException while reading the first line becomes a refusal instead of
            // escaping to the accept loop.
            line = await McpServiceFrameIo.ReadLineAsync( stream, ct ).ConfigureAwait( false );
        }
        catch( InvalidDataException ex )
        {
            return McpAttachResult.Refuse( ex.Message );
        }

        if( line is null )
        {
            // The stream ended before a full line arrived. Nothing was consumed, so the raw stream
            // goes on as a direct client.
            return McpAttachResult.Direct( stream );
        }

        if( !McpServiceFrameIo.LooksLikeFrame( line ) )
        {
            // The line was already consumed. It is put back with a newline in front of the rest of
            // the stream, and without a BOM, so the JSON-RPC reader sees no extra bytes.
            return McpAttachResult.Direct( new PrefixedStream( Utf8NoBom.GetBytes( line + "\n" ), stream ) );
        }

        McpServiceAttachFrame? frame = McpServiceFrameIo.Parse<McpServiceAttachFrame>( line );
        if( frame is null || frame.Op != "attach" )
        {
            return McpAttachResult.Refuse( "the first frame is not an attach." );
        }

        // Without a source no session can be claimed, so every attach frame is refused.
        McpServiceOrigin? origin = source?.TryClaim( frame.SessionId, frame.Token );
        if( origin is null )
        {
            return McpAttachResult.Refuse( $"session '{frame.SessionId}' was not announced, or the token does not match." );
        }

        return McpAttachResult.Announced( stream, origin );
    }
}

/// <summary>What the handshake turned a raw connection into.</summary>
internal sealed class McpAttachResult
{
    private McpAttachResult( System.IO.Stream input, McpServiceOrigin? origin, string? refusal )
    {
        Input = input;
        Origin = origin;
        Refusal = refusal;
    }

    /// <summary>The connection, carrying the line already read if there was one.</summary>
    public System.IO.Stream Input { get; }

    /// <summary>Set when the connection is an announced service attachment.</summary>
    public McpServiceOrigin? Origin { get; }

    /// <summary>Set when the connection is refused.</summary>
    public string? Refusal { get; }

    public bool IsRefused => Refusal is not null;

    public static McpAttachResult Direct( System.IO.Stream input ) => new( input, null, null );

    public static McpAttachResult Announced( System.IO.Stream input, McpServiceOrigin origin ) => new( input, origin, null );

    /// <summary>
    /// A refused result has a null Input. Check IsRefused before touching Input.
    /// </summary>
    public static McpAttachResult Refuse( string reason ) => new( null!, null, reason );
}
