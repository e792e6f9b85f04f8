/*
 * Converts chart templates to and from JSON. Written output is wrapped in an envelope whose
 * "$type" property carries a fixed marker and whose "template" property holds the template itself.
 * Reading accepts both the wrapped form and a bare template object. Clone makes a separate
 * instance by round-tripping through UTF-8 bytes.
 */
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using lanvaRix.Template;

namespace lanvaRix.Engine {
    public static class ChartTemplateSerializer {
        private const string TypeMarker = "dorvitecChartTemplate";
        private static readonly JsonSerializerOptions WriteOpts = new JsonSerializerOptions { WriteIndented = true};

        public static ChartTemplate Clone(ChartTemplate template) {
            ArgumentNullException.ThrowIfNull(template);
            // Uses the default options rather than WriteOpts, since the bytes are read straight
            // back and indentation does not matter.
            var bytes = JsonSerializer.SerializeToUtf8Bytes(template);
            return JsonSerializer.Deserialize<ChartTemplate>(bytes)
                ?? throw new InvalidDataException("ChartTemplate konnte nicht kopiert werden.");
        }

        public static ChartTemplate Deserialize(string json) {
            using var doc = JsonDocument.Parse(json);

            // Only the "template" property is deserialized when the root has "$type" equal to the
            // marker; otherwise the whole text is read as a bare template. GetProperty throws if
            // the marker is present but "template" is missing.
            string actualJson =
                doc.RootElement.TryGetProperty("$type", out var typeEl) &&
                typeEl.GetString() == TypeMarker
                    ? doc.RootElement.GetProperty("template").GetRawText()
                    : json;

            return JsonSerializer.Deserialize<ChartTemplate>(actualJson)
                ?? throw new InvalidDataException("ChartTemplate konnte nicht deserialisiert werden.");
        }

        public static ChartTemplate Deserialize(Stream stream) {
            // leaveOpen keeps the caller's stream usable after it is read to the end.
            using var reader = new StreamReader(stream, Encoding.UTF8, leaveOpen: true);
            return Deserialize(reader.ReadToEnd());
        }

        public static string Serialize(ChartTemplate template) {
            var templateNode = JsonSerializer.SerializeToNode(template, WriteOpts);

            var meta = new JsonObject {
                ["$type"] = TypeMarker,
                ["template"] = templateNode
            };

            return meta.ToJsonString(WriteOpts);
        }

    }
}
