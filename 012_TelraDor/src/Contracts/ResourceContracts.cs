using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace TelraDor.Contracts;

/// <summary>
/// resource/list の応答。
/// </summary>
public sealed record OaxResourcePoolContract(
    string Scope,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    string? ScopeHint,
    string PoolStamp,
    int Total,
    int Offset,
    int Count,
    int NextOffset,
    bool HasMore,
    List<OaxResourceBaseFolderContract>? BaseFolders,
    List<OaxResourcePoolEntryContract> Entries);

/// <summary>
/// resource/list の配下フォルダ項目。
/// </summary>
public sealed record OaxResourceBaseFolderContract(
    string Name,
    string Origin,
    string Location,
    bool ReadOnly,
    bool Reachable);
