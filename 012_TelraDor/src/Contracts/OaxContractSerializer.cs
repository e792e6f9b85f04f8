using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace TelraDor.Contracts;

/// <summary>
/// Die einzige Serialisierungsstelle des Servers (L2: "OAX-Contract-Serializer").
///
/// Einmal typed aufgesetzt — keine <c>JsonObject</c>-Anonymitäten an den
/// Serverkanten.
///
/// Der <see cref="OaxContractResolver"/> weist jeden Typ außerhalb des
/// Katalogs mit <see cref="OaxContractViolationException"/> ab: es gibt keinen
/// Reflection-Fallback, der ein neues Feld still durchreichte.
/// </summary>
internal static class OaxContractSerializer
{
    public static JsonSerializerOptions Options { get; } = new()
    {
        TypeInfoResolver = new OaxContractResolver(),
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        // Null-Felder werden NICHT gestripped (explizit null ist gültig).
        DefaultIgnoreCondition = JsonIgnoreCondition.Never,
        WriteIndented = false,
        MaxDepth = 16,
        Converters =
        {
            new OaxNodeIdConverter(),
            new OaxAppIdConverter(),
            new OaxRowsConverterFactory(),
        },
    };

    public static string Serialize(object value)
    {
        // GetType needs an instance, and the runtime type keeps the catalogue guard in force when
        // a contract is passed as object.
        ArgumentNullException.ThrowIfNull(value);
        // Typ zur Laufzeit: Katalog-Guard greift auch bei Upcast auf object.
        return JsonSerializer.Serialize(value, value.GetType(), Options);
    }
}

internal sealed class OaxContractResolver : IJsonTypeInfoResolver
{
    private readonly HashSet<Type> _allowed;
    private readonly DefaultJsonTypeInfoResolver _inner = new();

    public OaxContractResolver()
    {
        _allowed =
        [
            // Skalare des vereinbarten Kanon-Vokabulars
            typeof(string), typeof(bool), typeof(int), typeof(long),
            typeof(double), typeof(decimal),
            // ID-Typen
            typeof(OaxNodeId), typeof(OaxAppId),
        ];
        // Catalogue types that repeat a scalar or ID type are simply ignored by the set.
        foreach (var t in OaxContractCatalogue.Types)
        {
            _allowed.Add(t);
        }
    }

    /// <summary>
    /// Every type the serializer meets, including nested property, element and converter types,
    /// passes through here, so a catalogued record with one uncatalogued member is still refused.
    /// </summary>
    public JsonTypeInfo? GetTypeInfo(Type type, JsonSerializerOptions options)
    {
        if (!IsAllowed(type))
        {
            throw new OaxContractViolationException(type);
        }

        return _inner.GetTypeInfo(type, options);
    }

    private bool IsAllowed(Type? type)
    {
        if (type is null)
        {
            return false;
        }

        if (_allowed.Contains(type))
        {
            return true;
        }

        // Nullable<Skalar> → Unterliegendes prüfen
        var underlying = Nullable.GetUnderlyingType(type);
        // Nullable of an allowed type is accepted, for example int? for ContinueAt.
        if (underlying is not null)
        {
            return IsAllowed(underlying);
        }

        if (type.IsArray)
        {
            // Nested arrays recurse, so string[][] passes.
            return IsAllowed(type.GetElementType());
        }

        if (type.IsGenericType)
        {
            var genericDefinition = type.GetGenericTypeDefinition();

            // Only these sequence shapes are accepted, so a Dictionary or HashSet is refused even
            // when its elements are allowed.
            if (genericDefinition == typeof(List<>) || genericDefinition == typeof(IReadOnlyList<>)
                || genericDefinition == typeof(IList<>) || genericDefinition == typeof(IEnumerable<>)
                || genericDefinition == typeof(OaxRows<>))
            {
                return IsAllowed(type.GetGenericArguments()[0]);
            }
        }

        return false;
    }
}

/// <summary>
/// Ein Typ hat versucht, nach außen zu serialisieren, ohne im typed Katalog
/// zu stehen. Kein Reflection-Fallback existiert — das ist ein Entwicklungs-
/// Fehler, der laut auf den Aufrufer zeigt.
/// </summary>
public sealed partial class OaxContractViolationException : Exception
{
    public Type OffendingType { get; }
}
