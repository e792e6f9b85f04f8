using System.ComponentModel;
using System.IO;
using System.Linq;
using OAAppFrame.Handlers;

namespace OAAppFrame.Settings
{
    /// <summary>
    /// Offers the language files found in &lt;start&gt;/repository/languages (file names without
    /// ".xml") as the choices of a language property; other text may still be typed.
    /// </summary>
    public class LanguageConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext? context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext? context)
        {
            string dir = Path.Combine(Handler.ApplicationStartupDir, "repository", "languages");
            string[] names = Directory.Exists(dir)
                ? Directory.GetFiles(dir, "*.xml").Select(f => Path.GetFileNameWithoutExtension(f)).OrderBy(n => n).ToArray()
                : new string[0];
            return new StandardValuesCollection(names);
        }
    }
}
