namespace ApplicationLogic.Scripting.ScriptTemplates;

/// <summary>
/// Distinguishes OA3 source-line flavors for templates and snippets that are reused across both languages.
/// </summary>
public enum SourceCodeLanguage
{
    /// <summary>
    /// VB has value zero, so a default-initialized field means VB.
    /// </summary>
    VB,
    CSharp
}
