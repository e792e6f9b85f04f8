using System.Text.Json.Serialization;

namespace TelraDor.Contracts;

/// <summary>
/// One file or folder stored in a project's resource pool.
///
/// Kept as a record of its own and not as an <see cref="OaxRows{T}"/> column set. When
/// <see cref="Type"/>, <see cref="SizeBytes"/> or <see cref="InsertsAs"/> is <c>null</c>, that
/// property is not written at all.
/// </summary>
public sealed record OaxResourcePoolEntryContract(string Kind, int Base, string FolderPath,
    string Name,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? Type,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] long? SizeBytes,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? InsertsAs);
