/*
 * Holds one search hit's identity, descriptive strings, an integer Score and the MatchedIn list.
 */
using System.Collections.Generic;

namespace TelraDor.Contracts;

public sealed record OaxSearchHitContract(
    OaxAppId GlobalId,
    string Name,
    string Category,
    string Role,
    string Version,
    string ShortDescription,
    int Score,
    List<string> MatchedIn);
