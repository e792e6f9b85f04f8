/*
 * Builds, for one project, a dictionary of text lines that describe its parameters.
 * GetProjectParameterInfoContent first gathers one tuple per entry of ProjectParameters, holding
 * the signature's metadata and its current values formatted in the execution culture. It then
 * renders those tuples twice: under "cmdTemp" as comment lines plus a single execute command, and,
 * in service mode only, under "parameters" as semicolon-separated rows. FormatValue, Quote and
 * OneLine shape the single values for both outputs.
 */
using ApplicationLogic.Assignments;
using ApplicationLogic.ParameterSignatures;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ApplicationLogic.Helper
{
    /// <summary>
    /// Project information the command line prints and writes.
    /// </summary>
    public static class ProjectHelper
    {
        /// <summary>
        /// Used to format date values and also written out as -parNfr, so the command parses the
        /// values back with the pattern that produced them.
        /// </summary>
        private const string DateParseFormat = "yyyy-MM-dd HH:mm:ss";
        private const string TimeParseFormat = "HH:mm:ss";

        /// <summary>
        /// The project's parameters, indexed as -parN addresses them (the position in
        /// ProjectParameters): "cmdTemp" (one comment line per parameter, then the execute command
        /// with the current values, list values joined by forceMultiEntryDelim), "parameters"
        /// (the lines of parameters.csv, service mode only). Values of passwords and sensitive
        /// parameters are never written; parameters that can't be set from a string are listed but
        /// left out of the command.
        /// </summary>
        public static Dictionary<string, object> GetProjectParameterInfoContent(Project prj, string forceMultiEntryDelim, bool isServiceMode, bool json_pretty)
        {
            // An empty delimiter falls back to ";", the default a parameter list is read with, so
            // no -parNDL pair is needed in that case.
            if (string.IsNullOrEmpty(forceMultiEntryDelim))
            {
                forceMultiEntryDelim = ";";
            }
            CultureInfo culture = prj.GetCultureForExecution();
            var infos = new List<(int Index, string Name, string DisplayName, string Type, bool IsList, bool IsOptional, bool Assignable, string ParseFormat, List<string> Values, string Description)>();

            // A null ProjectParameters yields no tuples, so the result still holds a header line
            // and a bare execute command.
            for (int i = 0; i < (prj.ProjectParameters?.Count ?? 0); i++)
            {
                ParameterReference reference = prj.ProjectParameters[i];
                BaseParameterSignature sig = reference?.GetParameterSignature(prj);
                // An unresolvable entry still gets a tuple so later indexes keep matching -parN.
                // It shows ItemID as name, an empty type and is not assignable, so it appears in
                // the comments and rows but never in the command.
                if (sig == null)
                {
                    infos.Add((i, reference?.ItemID, reference?.ItemID, string.Empty, false, false, false, null, new List<string>(), string.Empty));
                    continue;
                }
                ParameterCustomization custom = prj.GetEffectiveProjectParameterCustomization(reference);
                // Time is tested before Date, so a signature that matches both patterns gets
                // "HH:mm:ss".
                string parseFormat = sig is TimeParameterSignature ? TimeParseFormat : sig is DateParameterSignature ? DateParseFormat : null;

                var values = new List<string>();
                // Password and sensitive parameters keep an empty value list. In the command they
                // become "" (or an empty quoted list).
                if (sig is not PasswordParameterSignature && !sig.IsSensible)
                {
                    IEnumerable<object> assigned = (sig.Assignments ?? new List<BaseAssignment>())
                        .OfType<ValueAssignment>()
                        .Where(a => a.DataObject != null)
                        .Select(a => a.DataObject.Value);
                    // Only when nothing is assigned does the optional value replace the whole
                    // sequence; explicit assignments win.
                    if (!sig.IsAssigned && sig.OptionalValue != null)
                    {
                        assigned = new[] { sig.OptionalValue.Value };
                    }
                    values.AddRange(assigned.Where(v => v != null).Select(v => FormatValue(v, culture, parseFormat)));
                }

                // Strips the suffix for display, e.g. "TimeParameterSignature" becomes "Time";
                // other type names stay unchanged.
                string typeName = sig.GetType().Name;
                if (typeName.EndsWith("ParameterSignature", StringComparison.Ordinal))
                {
                    typeName = typeName.Substring(0, typeName.Length - "ParameterSignature".Length);
                }
                // The name shown is the customization's name, else DisplayName, else Name. A
                // signature counts as a list when it is an array or accepts more than one
                // assignment, e.g. MaxAssignments 3.
                infos.Add((i, sig.Name, custom?.CustomName ?? sig.DisplayName ?? sig.Name, typeName, sig.IsArray || sig.MaxAssignments > 1, sig.IsOptional,
                    sig is IAssignableFromString, parseFormat, values, custom?.CustomDescription ?? sig.Description ?? string.Empty));
            }

            // command templates
            var cmdTemp = new List<string>();
            cmdTemp.Add(string.Format("# {0}: {1} project parameter(s)", prj.ProjectName, infos.Count));
            foreach (var info in infos)
            {
                // Yields lines such as "# -par2 | From | Start | Date | optional | not settable
                // from the command line".
                cmdTemp.Add(string.Format("# -par{0} | {1} | {2} | {3}{4}{5}{6}{7}",
                    info.Index, info.Name, info.DisplayName, info.Type,
                    info.IsList ? " | list" : string.Empty,
                    info.IsOptional ? " | optional" : string.Empty,
                    info.Assignable ? string.Empty : " | not settable from the command line",
                    string.IsNullOrWhiteSpace(info.Description) ? string.Empty : " | " + OneLine(info.Description)));
            }
            var cmd = new List<string> { "OpenAnalyzerXCL", "execute", "-p", Quote(prj.ProjectSaveFilePath) };
            if (!string.IsNullOrWhiteSpace(prj.ProjectCultureInfoName))
            {
                cmd.Add("-cu");
                cmd.Add(prj.ProjectCultureInfoName.Trim());
            }
            // Non-assignable parameters are skipped, but the others keep their position index, so
            // the command may jump from -par0 to -par2.
            foreach (var info in infos.Where(info => info.Assignable))
            {
                if (info.IsList)
                {
                    // Values "a" and "b" with delimiter "|" give -par1L "a|b" -par1DL "|"; with
                    // ";" the DL pair is left out.
                    cmd.Add(string.Format("-par{0}L", info.Index));
                    cmd.Add(Quote(string.Join(forceMultiEntryDelim, info.Values)));
                    if (forceMultiEntryDelim != ";")
                    {
                        cmd.Add(string.Format("-par{0}DL", info.Index));
                        cmd.Add(Quote(forceMultiEntryDelim));
                    }
                }
                else
                {
                    cmd.Add(string.Format("-par{0}", info.Index));
                    // A single-valued parameter takes its first value, or "" when it has none.
                    cmd.Add(Quote(info.Values.FirstOrDefault() ?? string.Empty));
                }
                if (info.ParseFormat != null)
                {
                    cmd.Add(string.Format("-par{0}fr", info.Index));
                    cmd.Add(Quote(info.ParseFormat));
                }
            }
            // The whole command is one line, joined by spaces, after the comment lines.
            cmdTemp.Add(string.Join(" ", cmd));

            var result = new Dictionary<string, object>();
            result["cmdTemp"] = cmdTemp;

            // parameters.csv for the headless service
            if (isServiceMode)
            {
                // The ten header columns follow the field order of each row below.
                var parameters = new List<string> { "Index;Name;DisplayName;Type;IsList;IsOptional;Assignable;ParseFormat;Value;Description" };
                foreach (var info in infos)
                {
                    // Each field is passed through the chart writer's CSV escaping. ParseFormat is
                    // null for types other than date and time, and the flags are written as
                    // "True"/"False".
                    parameters.Add(string.Join(";", new[]
                    {
                        info.Index.ToString(CultureInfo.InvariantCulture), info.Name, info.DisplayName, info.Type,
                        info.IsList.ToString(), info.IsOptional.ToString(), info.Assignable.ToString(), info.ParseFormat,
                        string.Join(forceMultiEntryDelim, info.Values), OneLine(info.Description)
                    }.Select(ExportResultWriter_Chart.EscapeCSVString)));
                }
                result["parameters"] = parameters;
            }

            return result;
        }

        /// <summary>A value as the parameter's assignment from a string reads it back.</summary>
        private static string FormatValue(object value, CultureInfo culture, string parseFormat)
        {
            // A DateTime is written with the same pattern emitted as -parNfr, so a time parameter
            // drops its date part.
            if (value is DateTime dateTime && parseFormat != null)
            {
                return dateTime.ToString(parseFormat, culture);
            }
            // Uses the general format in the project culture, e.g. 1.5 becomes "1,5" in a culture
            // with a decimal comma.
            if (value is IFormattable formattable)
            {
                return formattable.ToString(null, culture);
            }
            return value.ToString();
        }

        private static string Quote(string text)
        {
            // Wraps the text in double quotes and backslash-escapes inner quotes, so a"b becomes
            // "a\"b". Null becomes "".
            return "\"" + (text ?? string.Empty).Replace("\"", "\\\"") + "\"";
        }

        private static string OneLine(string text)
        {
            // Turns CR and LF into spaces so a description stays on one comment line or row;
            // "a\r\nb" becomes "a  b".
            return (text ?? string.Empty).Replace("\r", " ").Replace("\n", " ").Trim();
        }
    }
}
