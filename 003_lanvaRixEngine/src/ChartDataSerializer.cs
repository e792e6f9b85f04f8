using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using lanvaRix.Data;

namespace lanvaRix.Engine;

/// <summary>
/// Serializes and deserializes a <see cref="ChartDataContainer"/> to/from its
/// columnar JSON format stored in a container file.
/// Integrated as a static helper within the <c>lanvaRix.Engine</c> namespace.
///
/// <para><b>JSON format:</b></para>
/// <code>{
///   "series": [
///     { "name": "Produktlinie", "dataType": "String",
///       "values": ["Produkt A", "Produkt B", "Produkt C"] },
///     { "name": "Umsatz", "dataType": "Int32",
///       "values": [1250, 980, 670] }
///   ]
/// }</code>
/// Supported dataType tags: String, Int32, Int64, Decimal, Float,
/// DateTime (ISO 8601 round-trip format), Boolean.
/// </summary>
internal static class ChartDataSerializer
{
    /// <summary>
    /// This options instance is shared because System.Text.Json caches metadata per options object,
    /// and reusing it avoids rebuilding that cache on each call.
    /// </summary>
    private static readonly JsonSerializerOptions WriteOpts = new() { WriteIndented = true };

    // ── Serialize ─────────────────────────────────────────────────────────

    internal static string Serialize(ChartDataContainer data)
    {
        var seriesArray = new JsonArray();
        foreach (var series in data.GetAllSeries())
        {
            var vals = new JsonArray();
            foreach (var v in series.ValuesAsObjects)
            {
                // Each case matches a tag the reader parses. Values of other runtime types are
                // written as their ToString text, and DateTime uses the "o" round-trip format.
                JsonNode jv = v switch
                {
                    null        => null!,
                    string  s   => JsonValue.Create(s),
                    int     i   => JsonValue.Create(i),
                    long    l   => JsonValue.Create(l),
                    decimal m   => JsonValue.Create(m),
                    float   f   => JsonValue.Create(f),
                    DateTime d  => JsonValue.Create(d.ToString("o")),
                    bool    b   => JsonValue.Create(b),
                    _           => JsonValue.Create(v.ToString())
                };
                vals.Add(jv);
            }
            // dataType is the enum name, which the reader parses back with Enum.TryParse.
            seriesArray.Add(new JsonObject
            {
                ["name"]     = series.Name,
                ["dataType"] = series.DataType.ToString(),
                ["values"]   = vals
            });
        }

        var root = new JsonObject { ["series"] = seriesArray };
        return root.ToJsonString(WriteOpts);
    }

    // ── Deserialize ───────────────────────────────────────────────────────

    /// <summary>Parses data JSON text and returns the corresponding <see cref="ChartDataContainer"/>.</summary>
    /// <exception cref="InvalidDataException">The JSON is malformed or has an unexpected structure.</exception>
    internal static ChartDataContainer Deserialize(string json)
    {
        using var doc = ParseJson(json);

        // ── Auto-detect: OAX-JSON document (has structureType at root) ────
        if (doc.RootElement.ValueKind == JsonValueKind.Object &&
            doc.RootElement.TryGetProperty("structureType", out _))
        {
            var jsonBytes = System.Text.Encoding.UTF8.GetBytes(json);
            using var ms  = new MemoryStream(jsonBytes);
            return OaxJsonImporter.Import(ms);
        }

        return ParseDocument(doc);
    }

    /// <summary>Reads data JSON text from a stream and returns the corresponding <see cref="ChartDataContainer"/>.</summary>
    /// <exception cref="IOException">An I/O error occurred while reading the stream.</exception>
    /// <exception cref="InvalidDataException">The JSON is malformed or has an unexpected structure.</exception>
    internal static ChartDataContainer Deserialize(Stream stream)
    {
        // leaveOpen keeps the caller's stream open, so the caller disposes it. A byte order mark,
        // if present, overrides the UTF-8 default.
        using var reader = new StreamReader(stream, System.Text.Encoding.UTF8, detectEncodingFromByteOrderMarks: true,
                                            bufferSize: -1, leaveOpen: true);
        return Deserialize(reader.ReadToEnd());
    }

    /// <summary>
    /// Core deserialization routine: parses an open <paramref name="doc"/> into a
    /// <see cref="ChartDataContainer"/>. Throws <see cref="InvalidDataException"/> if any
    /// required property is absent, has an incompatible type, or contains values that cannot
    /// be parsed to the target data types. Series with an unknown data type are skipped.
    /// </summary>
    private static ChartDataContainer ParseDocument(JsonDocument doc)
    {
        try
        {
            var container = new ChartDataContainer();
            var seriesArr = doc.RootElement.GetProperty("series");

            foreach (var entry in seriesArr.EnumerateArray())
            {
                string name     = entry.GetProperty("name").GetString() ?? string.Empty;
                string dataType = entry.GetProperty("dataType").GetString() ?? string.Empty;
                var    vals     = entry.GetProperty("values");

                // Unknown tags skip the series without error. Enum.TryParse is case-sensitive here
                // and also accepts numeric text, so "99" parses to an unnamed value and falls to
                // the string arm below.
                if (!Enum.TryParse<SeriesDataType>(dataType, out var dt))
                    continue;

                IDataSeries series = dt switch
                {
                    SeriesDataType.String   => ParseSeries<string>  (name, vals, e => e.GetString()!),
                    SeriesDataType.Int32    => ParseSeries<int>      (name, vals, e => e.GetInt32()),
                    SeriesDataType.Int64    => ParseSeries<long>     (name, vals, e => e.GetInt64()),
                    SeriesDataType.Decimal  => ParseSeries<decimal>  (name, vals, e => e.GetDecimal()),
                    SeriesDataType.Float    => ParseSeries<float>    (name, vals, e => e.GetSingle()),
                    SeriesDataType.DateTime => ParseSeries<DateTime> (name, vals, e => DateTime.Parse(e.GetString()!, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind)),
                    SeriesDataType.Boolean  => ParseSeries<bool>     (name, vals, e => e.GetBoolean()),
                    _                       => ParseSeries<string>   (name, vals, e => e.GetString()!)
                };

                container.AddSeries(series);
            }

            return container;
        }
        catch (Exception ex) when (ex is not InvalidDataException)
        {
            throw new InvalidDataException("data.json konnte nicht gelesen werden.", ex);
        }
    }

    private static JsonDocument ParseJson(string json)
    {
        try
        {
            return JsonDocument.Parse(json);
        }
        catch (JsonException ex)
        {
            throw new InvalidDataException("data.json konnte nicht gelesen werden.", ex);
        }
    }

    private static DataSeries<T> ParseSeries<T>(
        string name, JsonElement vals, Func<JsonElement, T> parse)
    {
        var series = new DataSeries<T>(name);
        foreach (var v in vals.EnumerateArray())
            if (v.ValueKind == JsonValueKind.Null) series.AddNull(); else series.Add(parse(v));
        return series;
    }
}
