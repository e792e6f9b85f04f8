namespace TelraDor.Contracts;

using System.Collections.Generic;

/// <summary>
/// Keywords and Extensions count toward equality by reference, not by their contents.
/// </summary>
public sealed record PrivebexAppTermsContract(
    PrivebexAppId GlobalId,
    string Name,
    string Summary,
    List<string> Keywords,
    List<PrivebexAppExtensionTitleContract> Extensions);

public sealed record PrivebexAppExtensionTitleContract(
    string Name,
    string Title);
