/*
 * Positional records describing an app by id, name, summary, keywords and named, titled
 * extensions.
 */
namespace TelraDor.Contracts;

using System.Collections.Generic;

public sealed record OaxAppTermsContract(
    OaxAppId GlobalId,
    string Name,
    string Summary,
    List<string> Keywords,
    List<OaxAppExtensionTitleContract> Extensions);

public sealed record OaxAppExtensionTitleContract(
    string Name,
    string Title);
