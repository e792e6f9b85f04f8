using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace dorvitec.SylaNo.Service;

/// <summary>
/// Reads and writes the service frames: one JSON object per line. Reading takes one byte at a
/// time and never past the newline, so what follows the line stays in the stream for whoever
/// reads it next.
/// </summary>
internal static class McpServiceFrameIo
{
    /// <summary>Longest line accepted; a longer one is not a frame of this protocol.</summary>
    public const int MaxLineBytes = 65_536;

    private static readonly UTF8Encoding Utf8NoBom = new(encoderShouldEmitUTF8Identifier: false);

    private static readonly JsonSerializerOptions SerializerOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        PropertyNameCaseInsensitive = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    };

    /// <summary>
    /// Reads one line without its line break. Null when the stream ends before a newline.
    /// Throws <see cref="InvalidDataException"/> for a line over <see cref="MaxLineBytes"/>.
    /// </summary>
    public static async Task<string?> ReadLineAsync(Stream stream, CancellationToken ct)
    {
        byte[] one = new byte[1];
        using var line = new MemoryStream();

        while (true)
        {
            int read = await stream.ReadAsync(one.AsMemory(0, 1), ct).ConfigureAwait(false);
            if (read == 0)
            {
                return null;
            }

            if (one[0] == (byte)'\n')
            {
                break;
            }

            if (line.Length >= MaxLineBytes)
            {
                throw new InvalidDataException($"A line is longer than {MaxLineBytes} bytes.");
            }

            line.WriteByte(one[0]);
        }

        string text = Utf8NoBom.GetString(line.GetBuffer(), 0, (int)line.Length);
        return text.EndsWith('\r') ? text[..^1] : text;
    }

    /// <summary>
    /// A service frame is a JSON object with an "op" and without "jsonrpc"; anything else is
    /// left to the JSON-RPC reader.
    /// </summary>
    public static bool LooksLikeFrame(string line)
    {
        if (string.IsNullOrWhiteSpace(line))
        {
            return false;
        }

        try
        {
            using JsonDocument document = JsonDocument.Parse(line);
            JsonElement root = document.RootElement;

            return root.ValueKind == JsonValueKind.Object
                && root.TryGetProperty("op", out JsonElement op)
                && op.ValueKind == JsonValueKind.String
                && !root.TryGetProperty("jsonrpc", out _);
        }
        catch (JsonException)
        {
            return false;
        }
    }

    /// <summary>The frame in the line, or null when the line does not read as one.</summary>
    public static T? Parse<T>(string line) where T : class
    {
        try
        {
            return JsonSerializer.Deserialize<T>(line, SerializerOptions);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    public static async Task WriteAsync<T>(Stream stream, T frame, CancellationToken ct)
    {
        byte[] bytes = Utf8NoBom.GetBytes(JsonSerializer.Serialize(frame, SerializerOptions) + "\n");
        await stream.WriteAsync(bytes, ct).ConfigureAwait(false);
        await stream.FlushAsync(ct).ConfigureAwait(false);
    }
}
