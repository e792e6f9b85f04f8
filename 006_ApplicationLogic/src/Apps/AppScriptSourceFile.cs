using ApplicationLogic.Scripting.ScriptTemplates;

namespace ApplicationLogic.Apps
{
    /// <summary>
    /// Portable representation of one user script's source text, used when packaging looks bundles.
    /// </summary>
    /// <param name="ScriptName">User-vergebener Name des Skripts (Classname im generierten Code, geparst aus dem Header).</param>
    /// <param name="FileName">Dateiname unter &lt;looks-bundle&gt;/Scripting/Sources/ (kein Pfad).</param>
    /// <param name="Source">Roh-Quelltext aus Script.ScriptSource.</param>
    /// <param name="Language">Sprachdialekt aus Script.ScriptLanguage.</param>
    public sealed record AppScriptSourceFile(string ScriptName, string FileName, string Source, SourceCodeLanguage Language);
}
