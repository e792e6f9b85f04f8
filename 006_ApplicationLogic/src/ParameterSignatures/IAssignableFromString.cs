using System.Globalization;

namespace ApplicationLogic.ParameterSignatures;

/// <summary>
/// Leaf payload implementing string-backed parameter semantics (value text and typed API updates).
/// </summary>
public interface IAssignableFromString
{
    void AssignFromString(string value, Project project, CultureInfo? cult = null);

    /// <summary>
    /// The exact variants need a non-null culture and a format string, while the plain ones allow a
    /// null culture.
    /// </summary>
    void AssignFromStringParseExact(string value, Project project, CultureInfo cult, string formatString);

    void AssignFromStringList(string listValue, string listDelimiter, Project project, CultureInfo? cult = null);

    void AssignFromStringListParseExact(string listValue, string listDelimiter, Project project, CultureInfo cult,
        string formatString);
}
