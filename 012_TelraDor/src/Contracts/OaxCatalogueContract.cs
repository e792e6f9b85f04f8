using System.Collections.Generic;

namespace TelraDor.Contracts;

/// <summary>One page of the process catalogue.</summary>
public sealed record OaxCatalogueContract(
    int Total,
    int Offset,
    int Count,
    int NextOffset,
    bool HasMore,
    string Language,
    List<OaxCatalogueEntryContract> Apps);
