using System.Collections.Concurrent;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace TelraDor.Contracts;

/// <summary>
/// Serializes a list of rows as an object of arrays: the column names go into <c>schema</c> once,
/// and every row becomes a positional array in <c>rows</c>.
///
/// This is an output format: nothing reads these structures back into contracts.
///
/// A column goes out only when it carries information in at least one row, as far as it can be
/// empty at all: reference-typed and nullable columns, node ids and app ids without a value, and
/// booleans marked with <see cref="OaxOmitWhenAllFalseAttribute"/> that are <c>false</c> in every
/// row are left out, in rows and in schema alike. Every other column always goes out, even with
/// its type's default value.
///
/// Column names are the constructor parameter names, converted by the serializer's naming policy.
/// </summary>
public sealed class OaxRows<T> where T : class
{
    /// <summary>The rows in the order they were produced.</summary>
    public List<T> Rows { get; }

    /// <summary>The number of rows, independent of the serializer.</summary>
    public int Count => Rows.Count;

    /// <summary>
    /// The source sequence is copied into a new list here, so later changes to it do not reach the
    /// output.
    /// </summary>
    public OaxRows(IEnumerable<T>? rows)
    {
        // null entries are dropped; a null list becomes an empty one
        Rows = rows?.Where(row => row is not null).ToList() ?? [];
    }
}

/// <summary>
/// On a boolean property of an <see cref="OaxRows{T}"/> row type: the column goes out only when
/// at least one row has it set (see <see cref="OaxRowsConverter{T}"/>).
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
internal sealed class OaxOmitWhenAllFalseAttribute : Attribute;

/// <summary>
/// Factory for the converters of <see cref="OaxRows{T}"/>.
/// </summary>
internal sealed class OaxRowsConverterFactory : JsonConverterFactory
{
    public override bool CanConvert(Type typeToConvert) =>
        typeToConvert.IsGenericType
        && typeToConvert.GetGenericTypeDefinition() == typeof(OaxRows<>);

    /// <summary>
    /// There is one converter per closed row type, and the row type is the single generic argument
    /// of OaxRows&lt;T&gt;.
    /// </summary>
    public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options) =>
        (JsonConverter)Activator.CreateInstance(
            typeof(OaxRowsConverter<>).MakeGenericType(typeToConvert.GetGenericArguments()[0]))!;
}

internal sealed class OaxRowsConverter<T> : JsonConverter<OaxRows<T>> where T : class
{
    /// <summary>The columns per row type, shared by every converter of the process.</summary>
    private static readonly ConcurrentDictionary<Type, Column[]> ColumnCache = new();

    /// <summary>
    /// Deserializing any contract that holds an OaxRows fails with this exception.
    /// </summary>
    public override OaxRows<T> Read(ref Utf8JsonReader reader, Type typeToConvert,
        JsonSerializerOptions options) =>
        throw new NotSupportedException(
            "Positional rows are an output format; nothing reads them back into contracts.");

    public override void Write(Utf8JsonWriter writer, OaxRows<T> value, JsonSerializerOptions options)
    {
        // A null OaxRows becomes JSON null, not an object with empty arrays.
        if (value is null)
        {
            writer.WriteNullValue();
            return;
        }

        // the columns in constructor order, described once per row type
        Column[] columns = ColumnsOf(typeof(T), options);
        List<T> rows = value.Rows;

        writer.WriteStartObject();
        // The output here is {"schema":[],"rows":[]}, so no column is chosen without data to judge
        // it by.
        if (rows.Count == 0)
        {
            // no rows: no columns either
            writer.WriteStartArray("schema");
            writer.WriteEndArray();
            writer.WriteStartArray("rows");
            writer.WriteEndArray();
            writer.WriteEndObject();
            return;
        }

        // a column that can be empty goes out only when at least one row carries information in it
        bool[] emitted = new bool[columns.Length];
        // With camelCase and two rows (A="x", B=null) and (A="y", B=null), the schema is ["a"] and
        // the rows are [["x"],["y"]].
        for (int index = 0; index < columns.Length; index++)
        {
            // Non-nullable value types always go out, so an int column holding only zeros still
            // appears.
            if (!CanBeEmpty(columns[index]))
            {
                emitted[index] = true;
                continue;
            }

            foreach (T row in rows)
            {
                // A single row with a value is enough to keep the column for every row.
                if (!IsEmpty(columns[index].Property.GetValue(row), columns[index].OmitWhenAllFalse))
                {
                    emitted[index] = true;
                    break;
                }
            }
        }

        // Schema and rows both follow the emitted flags, so each position in a row matches the
        // same position in the schema.
        writer.WriteStartArray("schema");
        for (int index = 0; index < columns.Length; index++)
        {
            if (emitted[index])
                writer.WriteStringValue(columns[index].Name);
        }

        writer.WriteEndArray();

        writer.WriteStartArray("rows");
        foreach (T row in rows)
        {
            writer.WriteStartArray();
            for (int index = 0; index < columns.Length; index++)
            {
                if (!emitted[index])
                    continue;

                object? fieldValue = columns[index].Property.GetValue(row);

                // through the serializer for the property type and not through the type of
                // the runtime instance
                JsonSerializer.Serialize(writer, fieldValue, columns[index].Type, options);
            }

            writer.WriteEndArray();
        }

        writer.WriteEndArray();
        writer.WriteEndObject();
    }

    /// <summary>
    /// The shape of a row type: the names of the parameters of its public constructor with the
    /// most parameters and the types of the properties behind them, in constructor order.
    ///
    /// Each parameter needs a public instance property of the same name; a parameter without one
    /// is a programming error and throws.
    /// </summary>
    private static Column[] ColumnsOf(Type rowType, JsonSerializerOptions options) =>
        ColumnCache.GetOrAdd(rowType, type =>
        {
            // Only public constructors are considered, so a record's copy constructor never
            // competes; among equal parameter counts the first one returned wins.
            ConstructorInfo constructor = type.GetConstructors()
                            .OrderByDescending(candidate => candidate.GetParameters().Length)
                            .FirstOrDefault() ??
                        throw new InvalidOperationException(
                            $"'{type.Name}' has no constructor to take the column order from.");

            var columns = new List<Column>();
            foreach (ParameterInfo parameter in constructor.GetParameters())
            {
                // The lookup uses the exact parameter name, as positional records produce it.
                PropertyInfo property = type.GetProperty(parameter.Name!,
                                            BindingFlags.Public | BindingFlags.Instance) ??
                                        throw new InvalidOperationException(
                                            $"'{type.Name}' has no property matching constructor parameter " +
                                            $"'{parameter.Name}'.");

                // Names come from the parameter through the naming policy only, so a
                // JsonPropertyName on the property has no effect here. The cache is keyed by row
                // type alone, so these names keep the policy of the options used first.
                string name = options.PropertyNamingPolicy?.ConvertName(parameter.Name!)
                              ?? parameter.Name!;

                // The mark counts only on bool properties, because CanBeEmpty ignores it on any
                // other type.
                bool omitWhenAllFalse =
                    property.GetCustomAttribute<OaxOmitWhenAllFalseAttribute>() is not null;
                columns.Add(new Column(name, property.PropertyType, property, omitWhenAllFalse));
            }

            return columns.ToArray();
        });

    /// <summary>
    /// <c>true</c> where <see cref="IsEmpty"/> asks a question at all: reference types, nullable
    /// value types, node and app ids, and booleans marked with
    /// <see cref="OaxOmitWhenAllFalseAttribute"/>.
    /// </summary>
    private static bool CanBeEmpty(in Column column) =>
        !column.Type.IsValueType
        || Nullable.GetUnderlyingType(column.Type) is not null
        || column.Type == typeof(OaxNodeId)
        || column.Type == typeof(OaxAppId)
        || (column.OmitWhenAllFalse && column.Type == typeof(bool));

    /// <summary>Whether the property value is a representation of no value.</summary>
    private static bool IsEmpty(object? value, bool omitWhenAllFalse) => value switch
    {
        null => true,
        OaxNodeId nodeId => !nodeId.HasValue,
        OaxAppId appId => !appId.HasValue,
        // a marked boolean counts as empty while it is false
        bool flag => omitWhenAllFalse && !flag,
        _ => false,
    };

    /// <summary>
    /// The column name, the declared property type, the property that carries the value, and
    /// whether <see cref="OaxOmitWhenAllFalseAttribute"/> is noted on it.
    /// </summary>
    private readonly record struct Column(string Name, Type Type, PropertyInfo Property,
        bool OmitWhenAllFalse);
}
