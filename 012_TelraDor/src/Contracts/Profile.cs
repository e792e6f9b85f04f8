/*
 * Positional records that carry a paged list of app profiles, each profile nesting its
 * column-effect, produced-item and extension records.
 */
using System.Collections.Generic;

namespace TelraDor.Contracts
{
    /// <summary>
    /// Generated value equality compares the List members by reference, so two lists holding equal
    /// profiles are unequal unless they share the same List instances.
    /// </summary>
    public sealed record OaxAppProfileListContract(string View, int Total, int Count, bool HasMore, int NextOffset,
        int DocVersion, List<string> NotListedGlobalIds, List<OaxAppProfileContract> Profiles);

    public sealed record OaxAppProfileContract(
        OaxAppId GlobalId,
        string Name,
        string Role,
        string Summary,
        List<string> Keywords,
        List<string> Consumes,
        string RowEffect,
        OaxColumnEffectContract ColumnEffect,
        string Scope,
        bool OrderDependent,
        List<string> Operation,
        List<OaxAppProducesContract> Produces,
        List<OaxAppExtensionContract> Extensions,
        List<OaxLocalVocabularyContract> LocalVocabulary);

    /// <summary>
    /// Input and added columns are single strings here, not lists.
    /// </summary>
    public sealed record OaxColumnEffectContract(string InputColumns, string AddsColumns,
        bool ModifiesExistingValues, bool DynamicColumnNames);

    public sealed record OaxAppProducesContract(string Kind, string Name);

    public sealed record OaxAppExtensionContract(string Name, string Title, string Summary);
}
