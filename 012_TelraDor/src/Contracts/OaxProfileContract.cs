using System.Collections.Generic;

namespace TelraDor.Contracts;

/// <summary>
/// One axis used in local app profiles.
///
/// The axis field name is kept outside C# hover. Here we only say what the axis means
/// and provide an exact Value/Meaning pair for every value used by this app profile.
/// </summary>
public sealed record OaxLocalVocabularyContract(
    string Axis,
    string Field,
    string Value,
    string Meaning
);

/// <summary>
/// Markdown explanation for one exact OAX app.
///
/// The useful part of this contract is Markdown: that is the explanation an AI
/// can use directly. Profile is the structured data behind that same content.
/// </summary>
public sealed record OaxAppExplanationContract(
    OaxAppId GlobalId,
    string Name,
    string Extension,
    string Markdown,
    bool IsCurrent,
    string AppVersion,
    string DocAppVersion,
    int DocVersion,
    string VersionNote,
    OaxAppProfileContract Profile
);

/// <summary>
/// General description of OAX generation language.
///
/// This is not one concrete app. It explains how to read OAX markdown by profile:
/// which fields exist and what value should be used.
/// </summary>
public sealed record OaxDocFormatContract(
    int DocVersion,
    string Note,
    string ExamplesAreNotACatalogue,
    List<OaxDocFormatAxisContract> Axes
);

/// <summary>
/// One axis in the OAX doc contract.
///
/// An axis is not a final app option by itself; it is a place where an app profile
/// picks exact values. Values under the same axis are within-axis alternatives.
/// Axis count is not one, two, three, or four; it is whatever valid markdown proves
/// for a profile. The single-axis proof artifact is visible text-generator
/// three-line input, not a bound typing app.
/// </summary>
public sealed record OaxDocFormatAxisContract(
    string Axis,
    string Purpose,
    string Type,
    string NotToConfuseWith,
    List<string> TrueExamples,
    List<OaxDocFormatValueContract> Values
);

/// <summary>
/// One value that can be used under an axis.
///
/// Examples here are values only. They are illustrative samples. They are not a
/// list of supported apps, and they are not the only larger legal structure.
/// </summary>
public sealed record OaxDocFormatValueContract(
    string Value,
    string Meaning,
    string NotToConfuseWith,
    List<string> Examples,
    string Status
);
