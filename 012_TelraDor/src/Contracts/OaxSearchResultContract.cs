/*
 * Groups search hits with Total, Count, HasMore, Language and ReadBeforeRecommending fields.
 */
using System.Collections.Generic;

namespace TelraDor.Contracts;

public sealed record OaxSearchResultContract(
    int Total,
    int Count,
    bool HasMore,
    string Language,
    string ReadBeforeRecommending,
    List<OaxSearchHitContract> Hits);
