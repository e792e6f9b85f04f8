/*
 * Declares two immutable positional records that carry an app's details, with each parameter's
 * details held in a nested list of the second record.
 */
using System.Collections.Generic;

namespace TelraDor.Contracts
{

    /// <summary>
    /// Record equality compares the Keywords and Parameters lists by reference rather than by
    /// contents, and those lists stay mutable even though the properties are init-only.
    /// </summary>
    public sealed record OaxAppDetailContract(
        OaxAppId GlobalId,
        string Name,
        string Category,
        string Role,
        string Version,
        string MinRequiredOaxVersion,
        string Description,
        List<string> Keywords,
        string OsCompatibility,
        bool Licensed,
        string Language,
        string Documentation,
        string DocumentationStatus,
        string Next,
        string ResolvedBy,
        int Candidates,
        OaxIoProfileContract Io,
        List<OaxParameterContract> Parameters);

    /// <summary>
    /// Nested inside OaxAppDetailContract.Parameters; ValueListItems, like the outer lists,
    /// compares by reference in generated equality.
    /// </summary>
    public sealed record OaxParameterContract(
        string Name,
        string DisplayText,
        string Description,
        string SubDescription,
        string Type,
        bool IsOptional,
        bool IsHidden,
        bool IsArray,
        int MaxAssignments,
        bool CanBeReferenced,
        bool MustBeReferenced,
        bool ValueListIsDynamic,
        bool ValueListIsBinding,
        List<OaxValueListItemContract> ValueListItems,
        OaxColumnMappingContract ColumnMapping,
        OaxFileReferenceContract FileReference,
        string OptionalValue,
        string OptionalDisplayValue);

}
