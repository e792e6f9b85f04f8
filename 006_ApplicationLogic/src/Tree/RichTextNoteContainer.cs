/*
 * Stores a note as rich text and turns it into plain text for display. GetCompleteNote decides
 * whether the text is RTF and, if so, hands it to RtfToPlainText. That method is a single-pass
 * scanner that tracks group nesting on a stack, drops formatting and ignored destinations, and
 * maps paragraph, tab and Unicode control words to characters. Every character it produces goes
 * through Emit, which applies both the group's skip flag and the count of Unicode fallback
 * characters still to drop.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ApplicationLogic.Tree
{
    /// <summary>
    /// A note kept as rich text (RTF, as the note editor saves it).
    /// </summary>
    [Serializable]
    public class RichTextNoteContainer : BaseNoteContainer
    {
        public string RichText { get; set; }

        // Groups whose text is no part of the note (tables of fonts, colours, styles, document info, pictures).
        private static readonly HashSet<string> SkippedDestinations = new(StringComparer.Ordinal)
        {
            "fonttbl", "colortbl", "stylesheet", "info", "pict", "header", "footer", "listtable", "listoverridetable", "generator", "xmlnstbl", "themedata", "datastore", "latentstyles",
        };

        /// <summary>
        /// The note as plain text: paragraphs and line breaks as new lines, formatting dropped.
        /// Text that is no RTF is taken as it is.
        /// </summary>
        public override string GetCompleteNote(int maxLength)
        {
            // A null RichText yields an empty note.
            string text = RichText ?? string.Empty;
            // Leading whitespace before {\rtf is tolerated. Any other text, including an empty
            // string, is returned unconverted but is still cut.
            if (text.TrimStart().StartsWith(@"{\rtf", StringComparison.Ordinal))
            {
                // A closing \par yields a trailing newline, which is trimmed here; plain text
                // keeps its own line ends.
                text = RtfToPlainText(text).TrimEnd('\r', '\n');
            }
            // Any negative maxLength means no limit; 0 gives an empty string.
            if (maxLength >= 0 && text.Length > maxLength)
            {
                text = text.Substring(0, maxLength);
            }
            return text;
        }

        private static string RtfToPlainText(string rtf)
        {
            StringBuilder result = new StringBuilder();
            // Per group: whether its text is skipped, and how many characters follow a \u as its fallback.
            Stack<(bool Skip, int UcSkip)> groups = new Stack<(bool Skip, int UcSkip)>();
            bool skip = false;
            int ucSkip = 1;
            int pendingFallback = 0;
            int i = 0;
            while (i < rtf.Length)
            {
                char c = rtf[i];
                if (c == '{')
                {
                    groups.Push((skip, ucSkip));
                    i++;
                    continue;
                }
                if (c == '}')
                {
                    // An unmatched closing brace leaves the state as it is.
                    if (groups.Count > 0)
                    {
                        (skip, ucSkip) = groups.Pop();
                    }
                    i++;
                    continue;
                }
                // Raw line breaks in the RTF source are only formatting; breaks in the note come
                // from \par and \line.
                if (c == '\r' || c == '\n')
                {
                    i++;
                    continue;
                }
                if (c != '\\')
                {
                    Emit(result, c, skip, ref pendingFallback);
                    i++;
                    continue;
                }
                // control symbol or control word
                i++;
                if (i >= rtf.Length)
                {
                    break;
                }
                char next = rtf[i];
                if (next == '\\' || next == '{' || next == '}')
                {
                    Emit(result, next, skip, ref pendingFallback);
                    i++;
                }
                else if (next == '\'')
                {
                    // Two hex digits give one byte, taken directly as a character code: \'41 is
                    // 65, which is 'A'. Three characters are stepped over even when the digits do
                    // not parse.
                    if (i + 2 < rtf.Length && int.TryParse(rtf.AsSpan(i + 1, 2), System.Globalization.NumberStyles.HexNumber, null, out int code))
                    {
                        Emit(result, (char)code, skip, ref pendingFallback);
                    }
                    i += 3;
                }
                else if (next == '*')
                {
                    // \* marks the rest of the current group as ignorable, as in {\*\generator
                    // ...}.
                    skip = true;
                    i++;
                }
                else if (char.IsLetter(next))
                {
                    int start = i;
                    while (i < rtf.Length && char.IsLetter(rtf[i]))
                    {
                        i++;
                    }
                    string word = rtf.Substring(start, i - start);
                    int paramStart = i;
                    if (i < rtf.Length && (rtf[i] == '-' || char.IsDigit(rtf[i])))
                    {
                        i++;
                        while (i < rtf.Length && char.IsDigit(rtf[i]))
                        {
                            i++;
                        }
                    }
                    int? param = i > paramStart ? int.Parse(rtf.AsSpan(paramStart, i - paramStart)) : null;
                    if (i < rtf.Length && rtf[i] == ' ')
                    {
                        i++;
                    }
                    switch (word)
                    {
                        case "par":
                        case "line":
                            Emit(result, '\n', skip, ref pendingFallback);
                            break;
                        case "tab":
                            Emit(result, '\t', skip, ref pendingFallback);
                            break;
                        case "uc":
                            ucSkip = param ?? 1;
                            break;
                        case "u":
                            pendingFallback = 0;
                            Emit(result, (char)((param ?? 0) < 0 ? param.Value + 65536 : param ?? 0), skip, ref pendingFallback);
                            pendingFallback = ucSkip;
                            break;
                        default:
                            // Other control words, such as bold or font size, produce no text.
                            if (SkippedDestinations.Contains(word))
                            {
                                skip = true;
                            }
                            break;
                    }
                }
                else
                {
                    // other control symbols (\~, \-, \_ ...)
                    if (next == '~')
                    {
                        // Only \~ (non-breaking space) gives text; every other control symbol is
                        // stepped over as one character.
                        Emit(result, ' ', skip, ref pendingFallback);
                    }
                    i++;
                }
            }
            return result.ToString();
        }

        private static void Emit(StringBuilder result, char c, bool skip, ref int pendingFallback)
        {
            // The characters after a \u are its fallback for old readers and are dropped.
            if (pendingFallback > 0)
            {
                // The fallback count is used up even inside skipped groups.
                pendingFallback--;
                return;
            }
            if (!skip)
            {
                result.Append(c);
            }
        }
    }
}
