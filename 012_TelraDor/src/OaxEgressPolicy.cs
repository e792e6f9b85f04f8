using System;
using System.Collections.Generic;
using System.Linq;

namespace TelraDor;

/// <summary>
/// Policy over <see cref="OaxDataClass"/> that decides what is allowed to leave the Host.
/// </summary>
public sealed class OaxEgressPolicy : IOaxEgressPolicy
{
    /// <summary>
    /// A set, so a class listed twice is allowed once.
    /// </summary>
    private readonly HashSet<OaxDataClass> _allowed;

    /// <summary>
    /// A null list allows nothing.
    /// </summary>
    public OaxEgressPolicy(IEnumerable<OaxDataClass> allowed)
        => _allowed = allowed == null ? [] : [.. allowed];

    /// <summary>
    /// Parses eine Semikolon-/Komma-separierte Liste aus <see cref="OaxDataClass"/>-Namen.
    /// Unbekannte Tokens werden nicht übernommen, sondern in <paramref name="unknownEntries"/> gemeldet.
    /// </summary>
    public static OaxEgressPolicy Parse(string? configuredClasses, out List<string> unknownEntries)
    {
        unknownEntries = [];
        var allowed = new List<OaxDataClass>();
        if (!string.IsNullOrWhiteSpace(configuredClasses))
        {
            // Both separators are accepted, and blank entries are dropped: "ProjectData; ;projectdata"
            // yields one class.
            foreach (var token in configuredClasses.Split([';', ','], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                // Case-insensitive, so "projectdata" and "ProjectData" parse alike.
                if (Enum.TryParse(token, ignoreCase: true, out OaxDataClass parsed))
                    allowed.Add(parsed);
                else
                    unknownEntries.Add(token);
            }
        }
        // Unknown tokens never widen the policy; an empty or blank setting allows nothing.
        return new OaxEgressPolicy(allowed);
    }

    public bool IsAllowed(OaxDataClass dataClass)
        => _allowed.Contains(dataClass);

    /// <summary>Alphabetisch sortierte Token-Repräsentation für <c>/capabilities/endpoints</c> und Log-Ausgaben.</summary>
    public string Describe()
        => _allowed.Count == 0
            ? "<none>"
            : string.Join(";", _allowed.Select(c => c.ToString()).OrderBy(c => c));
}
