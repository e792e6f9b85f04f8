using System.Collections.Generic;

namespace TelraDor.Contracts;

/// <summary>One catalogue entry.</summary>
public sealed record OaxCatalogueEntryContract(
    OaxAppId GlobalId,
    string? Name,
    string? Category,
    string? Role,
    string? Version,
    string? ShortDescription,
    List<string> Keywords,
    bool Licensed,
    OaxIoProfileContract? Io);
