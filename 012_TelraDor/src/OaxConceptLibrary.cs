using System;
using System.Collections.Generic;

namespace TelraDor {
  //  Library side of ONE library (OaxConceptLibrary, OaxAppDocLibrary) loaded
  //  from the repo's knowledge/ markdown: parsed once, text cached here.
  //  Tests override TryGetText; production passes the embedded-resource accessor.

  // Shared index model for both libraries: a CLOSED file/heading set extracted
  // from the markdown at load (unknown identifiers return not found, never
  // guessed text).
  // Topic = markdown file name without extension; Headings
  // = the file's headings, in source order.
  public sealed class OaxConceptTopicInfo {
    /// <summary>
    /// These strings are neither required nor initialized, so a topic built without them holds null
    /// despite the non-nullable type.
    /// </summary>
    public string Topic { get; init; }
    public string Title { get; init; }
    public string Purpose { get; init; }
    /// <summary>
    /// Defaults to an empty list so callers can enumerate without a null check.
    /// </summary>
    public IReadOnlyList<string> Headings { get; init; } = [ ];
  }

  //  Small in-text "concept here" marker resolved at load from the markdown
  //  (mark -> serving topic).
  public sealed class OaxConceptMark {
    public string Mark { get; init; }
    public string Topic { get; init; }
  }

  public sealed class OaxConceptLibrary {
    public string Language { get; init; }
    public string About { get; init; }
    public string AppliesTo { get; init; }
    public IReadOnlyList<OaxConceptTopicInfo> Topics { get; init; } = [ ];
    public IReadOnlyList<OaxConceptMark> Marks { get; init; } = [ ];
    /// <summary>
    /// Required, so no library exists without a text source; this accessor takes one string key.
    /// </summary>
    public required Func<string, string> TryGetText { get; init; }
  }

  //  The App-doc library: profiles plus the documentation version data.
  public sealed class OaxAppDocLibrary {
    public IReadOnlyList<OaxAppProfileInfo> Profiles { get; init; } = [ ];
    //  Version tag of the loaded documentation.
    public int DocVersion { get; init; }
    //  Documentation-format contract — the LOADED text's version, next to docVersion.
    public OaxDocFormatInfo? DocFormat { get; init; }
    /// <summary>
    /// This accessor takes two string keys, unlike the concept library's single-key one.
    /// </summary>
    public required Func<string, string, string> TryGetText { get; init; }
  }
}
