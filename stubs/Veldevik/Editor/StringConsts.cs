// Stand-in for Veldevik.Editor.Common.StringConsts of the commercial Veldevik code editor (not available
// here): only the status texts the script editor control (008) shows.
namespace Veldevik.Editor.Common
{
    public static class StringConsts
    {
        /// <summary>Format of the caret position: {0} line, {1} column, both one based.</summary>
        public static string StatusText = "Line {0}, Col {1}";
        public static string StatusReadOnly = "Read only";
        public static string StatusModified = "Modified";
        public static string StatusOverwrite = "Overwrite";
    }
}
