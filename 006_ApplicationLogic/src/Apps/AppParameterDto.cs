using System.Collections.Generic;
using System.Text.Json.Serialization;

/// <param name="Name">The parameter's XML name.</param>
/// <param name="DisplayText">The parameter's name as shown to the user.</param>
/// <param name="Description">The parameter's description as provided by the app developer.</param>
/// <param name="SubDescription">The parameter's sub-description as provided by the app developer.</param>
/// <param name="IsOptional">Whether assigning a value to the parameter is optional.</param>
/// <param name="IsHidden">Whether the parameter is internal-only and hidden from the user.</param>
/// <param name="Type">The parameter's data type (mapped from regulation tokens).</param>
/// <param name="ValueListIsDynamic">Whether the value list is generated dynamically (not predefined).</param>
/// <param name="ValueListIsBinding">Whether the value list restricts allowed values; omitted from JSON when <c>false</c>.</param>
/// <param name="ValueListItems">The names of the parameter's value list items (empty when <see cref="ValueListIsDynamic"/> is <c>true</c>).</param>
/// <param name="MaxAssignments">The parameter's usage cardinality.</param>
/// <param name="CanBeReferenced">Whether a table/cell reference may be provided instead of a direct value.</param>
/// <param name="MustBeReferenced">Whether only a table/cell reference is allowed.</param>
/// <param name="ColumnMapping">How a the parameter maps to a database column; <c>null</c> when no mapping is defined.</param>
/// <param name="FileReference">The referenced output file/app details; <c>null</c> when the parameter is not a file reference.</param>
/// <param name="OptionalValue">The initial value applied when the parameter is inserted in a procedure without the default flag (inverse of official <c>OptionalValue</c>).</param>
/// <param name="DefaultValue">The optional default value applied when the parameter is inserted in a procedure.</param>
/// <param name="UseDefaultValue">Whether to take the default value instead of the optional value when inserting the parameter in a procedure.</param>
namespace ApplicationLogic.Apps;

/// <summary>
/// ValueListIsBinding is written only when true. On reading, a missing value deserializes as false,
/// so its meaning survives a round trip. ColumnMapping and FileReference carry no such condition
/// and are written as null under default options. Record equality compares ValueListItems by list
/// reference, not by content.
/// </summary>
public sealed record AppParameterDto(
    string Name,
    string DisplayText,
    string Description,
    string SubDescription,
    bool IsOptional,
    bool IsHidden,
    string Type,
    bool ValueListIsDynamic,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)] bool ValueListIsBinding,
    List<AppValueListItemDto> ValueListItems,
    int MaxAssignments,
    bool CanBeReferenced,
    bool MustBeReferenced,
    AppColumnMappingDto ColumnMapping,
    AppFileReferenceDto FileReference,
    AppSignatureValueDto OptionalValue,
    AppSignatureValueDto DefaultValue,
    bool UseDefaultValue);
