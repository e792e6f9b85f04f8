using System.Globalization;

namespace ApplicationLogic.Helper
{
    /// <summary>
    /// What the command line says about one project parameter (-parN and its -parNl, -parNdl,
    /// -parNcu, -parNfr companions): the value text, whether it is a list and with which
    /// delimiter, the culture and the date/time parse format.
    /// </summary>
    public class ParameterArgsWrapper
    {
        public string ArgValueString { get; set; }

        public bool IsList { get; set; }

        public string ListDelimiter { get; set; } = ";";

        /// <summary>A delimiter other than the default ";" was given.</summary>
        public bool IsCustomListDelimiter => ListDelimiter != ";";

        public CultureInfo Culture { get; set; }

        public string DateTimeParseFormat { get; set; }

        public ParameterArgsWrapper(string argValueString)
        {
            ArgValueString = argValueString;
        }
    }
}
