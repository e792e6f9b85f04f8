/*
 * Upgrades a serialized project string step by step through known format versions. Conversions
 * maps each source version to a step function that returns the next version and the converted
 * text, and Convert recurses along that chain until the target is reached. The 1.0 to 1.1 step
 * rewrites old FilterSettings blocks on the raw text using regular expressions and string
 * templates. The 1.1 to 1.2 step parses the text as XML and wraps ProjectData item values in
 * ArrayOfString. Each step logs its duration and reports status through the task passed in.
 */
using ApplicationLogic.Tasks;
using NLog;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace ApplicationLogic
{
	class ProjectConverter
	{
		private static Logger _Logger = LogManager.GetLogger("OA");

		/// <summary>
		/// Keyed by source version. A new format version needs an entry here whose function returns
		/// the version it produces; otherwise Convert cannot get past the current last version.
		/// </summary>
		private static Dictionary<string, Func<string, BaseNonCancelableTask, (string, string)>> Conversions = new Dictionary<string, Func<string, BaseNonCancelableTask, (string, string)>>
		{
			{"1.0", ConvertTo1_1},
			{"1.1", ConvertTo1_2}
		};
		/// <summary>
		/// Counts ten steps per major version plus the minor difference when it is positive. E.g.
		/// "1.0" to "1.2" gives 2, and "1.1" to "2.0" gives 10 + 0 = 10. Both strings need at least
		/// two dot-separated integer parts, or the indexing or int.Parse throws.
		/// </summary>
		public static int GetRequiredConversionSteps(string fromVersion, string toVersion)
		{
			var fromVersionParts = fromVersion.Split(".");
			var fromMajor = int.Parse(fromVersionParts[0]);
			var fromMinor = int.Parse(fromVersionParts[1]);
			var toVersionParts = toVersion.Split(".");
			var toMajor = int.Parse(toVersionParts[0]);
			var toMinor = int.Parse(toVersionParts[1]);
			return (toMajor - fromMajor) * 10 + Math.Max(toMinor - fromMinor, 0);
		}

		/// <summary>
		/// Returns the input unchanged when the versions match; otherwise it applies the step for
		/// fromVersion and recurses with the version that step returns. E.g. "1.0" to "1.2" runs
		/// ConvertTo1_1, then ConvertTo1_2, then stops on equality. Any source version without an
		/// entry throws OAException with code 100; this includes the last version whenever the
		/// target was not reached, such as "1.2" to "1.1".
		/// </summary>
		internal static string Convert(string serializedProject, string fromVersion, string toVersion, BaseNonCancelableTask task)
		{

			if (fromVersion == toVersion)
				return serializedProject;

			if (!Conversions.ContainsKey(fromVersion))
				throw new Exceptions.OAException(String.Format(Application.LanguageHandler.AllText.Messages.Errors.T2_ConverterFromToDoesNotExist, fromVersion, toVersion), 100, null);

			var (tmpToVersion, tmpSerializedProject) = Conversions[fromVersion](serializedProject, task);
			return Convert(tmpSerializedProject, tmpToVersion, toVersion, task);
		}

		/// <summary>
		/// Works on raw text rather than XML. Each matched old FilterSettings block is replaced in
		/// the builder by a numbered placeholder such as "{0}", and its new form is stored in
		/// replacements. One final string.Format then fills all the placeholders at once.
		/// </summary>
		private static (string, string) ConvertTo1_1(string serializedProject, BaseNonCancelableTask task)
		{
			_Logger.Info("Convert Project to Version 1.1");
			task.RaiseUpdateEvent(String.Format(Application.LanguageHandler.AllText.Messages.Informations.T2_ConvertProject, "1.0", "1.1"), true);
			var toVersion = "1.1";
			StringBuilder sbCurrent = new StringBuilder(serializedProject);
			// Braces are escaped twice here, so "{" becomes "{{{{" and the whole text can pass
			// through string.Format. Format turns "{{{{" into "{{", and the final Replace turns
			// that back into "{".
			sbCurrent.Replace("{", "{{").Replace("}", "}}");
			_Logger.Debug("Escaped curly brackets");
			sbCurrent.Replace("{", "{{").Replace("}", "}}");
			_Logger.Debug("Escaped curly brackets");

			// We replace all old FilterSettings with a placeholder first:
			var FilterSettingsRegex = new Regex("<FilterSettings(.|(\\n)(?=( +<C)))+\\n *<\\/FilterSettings>", RegexOptions.Compiled, TimeSpan.FromSeconds(10));
			// Slots: {0} the type name, {1} the data object type, {2} the xsd value type, {3} the
			// value, {4} the Criteria element, {5} the CaseSensitive element or empty.
			var FilterSettingsTemplate = "<FilterSettings xsi:type=\"{0}\">" + Environment.NewLine +
					"   <Assignment xsi:type=\"ValueAssignment\">" + Environment.NewLine +
					"       <DataObject xsi:type=\"{1}\">" + Environment.NewLine +
					"           <Value xsi:type=\"xsd:{2}\">{3}</Value>" + Environment.NewLine +
					"       </DataObject>" + Environment.NewLine +
					"   </Assignment>" + Environment.NewLine +
					"   {4}" + Environment.NewLine +
					"   {5}" + Environment.NewLine +
					"</FilterSettings>" + Environment.NewLine;
			var BoolFilterSettingsTemplate = "<FilterSettings xsi:type=\"BoolFilterSettings\">" + Environment.NewLine +
					"   {0}" + Environment.NewLine +
					"</FilterSettings>" + Environment.NewLine;
			// The pattern spans from "<FilterSettings" to its closing tag only when every inner
			// line starts with spaces and "<C", because a newline is consumed only when that
			// lookahead holds. Blocks already in the Assignment form therefore do not match.
			// Matching gives up after ten seconds.
			var matches = FilterSettingsRegex.Matches(sbCurrent.ToString());
			_Logger.Debug($"Found {matches.Count} old FilterSettings that have to be replaced");
			var replacements = new string[matches.Count];
			int index = 0;
			// The matches were found on the text before any replacement, so each match.Index must
			// be shifted back by the total length removed so far.
			int accumulatedReplacementDifference = 0;
			Stopwatch stopWatch = new Stopwatch();
			var dtStart = DateTime.Now;

			foreach (var match in matches.Cast<Match>())
			{
				stopWatch.Restart();


				_Logger.Debug($"Replacing {index + 1}. Match");
				sbCurrent.Remove(match.Index - accumulatedReplacementDifference, match.Length).Insert(match.Index - accumulatedReplacementDifference, $"{{{index}}}");
				// A placeholder is 2 plus its digit count long. E.g. a 300-character match at
				// index 0 becomes "{0}" and shifts every later position back by 297.
				accumulatedReplacementDifference += match.Length - 2 - index.ToString().Length;
				// Takes the first quoted word in the block, which is the old xsi:type value.
				var varTypeMatch = Regex.Match(match.Value, "\"\\w+\"");
				var criteriaMatch = Regex.Match(match.Value, "<Criteria>\\w*<\\/Criteria>");
				var compareValueMatch = Regex.Match(match.Value, "<CompareValue>.+");
				var compareValue = compareValueMatch.Value.Trim();
				// Strips "<CompareValue>" (14 characters) and "</CompareValue>" (15) from the
				// trimmed line, then undoes one escape level. The remaining "{{" is undone by the
				// final Replace, because Format does not re-parse its arguments. Each block is
				// expected to have a CompareValue line that closes on the same line.
				compareValue = compareValue[14..^15].Replace("{{", "{").Replace("}}", "}");
				// If no type is found, or the type is not listed below, the slot stays null.
				// string.Format writes null as an empty string, so that block disappears from the
				// text.
				if (varTypeMatch.Success)
				{
					var old_Var_Type = varTypeMatch.Value.Trim('\"');
					switch (old_Var_Type)
					{
						case "TextFilterSettings":
							var caseSensitiveMatch = Regex.Match(match.Value, "<CaseSensitive>.+");
							if (compareValue == string.Empty) // was <CompareLength>
							{
								var compareSubValueMatch = Regex.Match(match.Value, "<CompareLength>\\d<\\/CompareLength>");
								var compareSubValue = compareSubValueMatch.Value.Trim();
								// 15 and 16 are the lengths of "<CompareLength>" and
								// "</CompareLength>". Only a single-digit value matches the
								// pattern; anything else leaves the value slot empty.
								compareSubValue = compareSubValueMatch.Success ? compareSubValue[15..^16] : string.Empty;
								replacements[index] = string.Format(FilterSettingsTemplate, old_Var_Type, "NumberDataObject", "decimal", compareSubValue, criteriaMatch.Value, caseSensitiveMatch.Value);
							}
							else
							{
								replacements[index] = string.Format(FilterSettingsTemplate, old_Var_Type, "TextDataObject", "string", compareValue, criteriaMatch.Value, caseSensitiveMatch.Value);
							}
							break;
						case "DateFilterSettings":
							if (compareValue == string.Empty)
							{
								var compareSubValueMatch = Regex.Match(match.Value, "<CompareNumber>\\d<\\/CompareNumber>");
								var compareSubValue = compareSubValueMatch.Value.Trim();
								// Same slicing as above, using the equally long CompareNumber
								// tags.
								compareSubValue = compareSubValueMatch.Success ? compareSubValue[15..^16] : string.Empty;
								replacements[index] = string.Format(FilterSettingsTemplate, old_Var_Type, "NumberDataObject", "decimal", compareSubValue, criteriaMatch.Value, "");
							}
							else
							{
								replacements[index] = string.Format(FilterSettingsTemplate, old_Var_Type, "DateDataObject", "dateTime", compareValue, criteriaMatch.Value, "");
							}
							break;
						case "LongFilterSettings":
						case "DecimalFilterSettings":
							replacements[index] = string.Format(FilterSettingsTemplate, old_Var_Type, "NumberDataObject", "decimal", compareValue, criteriaMatch.Value, "");
							break;
						case "TimeFilterSettings":
							replacements[index] = string.Format(FilterSettingsTemplate, old_Var_Type, "TimeDataObject", "dateTime", compareValue, criteriaMatch.Value, "");
							break;
						case "BoolFilterSettings":
							// Bool filters keep only their Criteria element, and no value is
							// carried over.
							replacements[index] = string.Format(BoolFilterSettingsTemplate, criteriaMatch.Value);
							break;
					}
				}
				index++;

				// Reports progress after each block.
				task.RaiseProgressEvent(index, index, matches.Count, dtStart);
			}
			var modifiedSerializedProject = string.Format(sbCurrent.ToString(), (object[])replacements).Replace("{{", "{").Replace("}}", "}");
			var dtStop = DateTime.Now;
			_Logger.Debug("De-Escaped curly brackets");
			_Logger.Info("Finished converting to Version 1.1");
			_Logger.Info($"Converting to 1.1 took {(dtStop - dtStart).TotalMinutes:0.00} min");
			return (toVersion, modifiedSerializedProject);
		}
		/// <summary>
		/// Parses the text as XML and handles only the first ProjectData element, since the loop
		/// breaks after it. For each item beneath it, the first value element without an
		/// ArrayOfString child is replaced by one holding a copy of its string child. E.g.
		/// &lt;value&gt;&lt;string&gt;x&lt;/string&gt;&lt;/value&gt; becomes
		/// &lt;value&gt;&lt;ArrayOfString&gt;&lt;string&gt;x&lt;/string&gt;&lt;/ArrayOfString&gt;&lt;/value&gt;.
		/// Values that are already wrapped are skipped.
		/// </summary>
		private static (string, string) ConvertTo1_2(string serializedProject, BaseNonCancelableTask task)
		{
			_Logger.Info("Convert Project to Version 1.2");
			task.RaiseUpdateEvent(String.Format(Application.LanguageHandler.AllText.Messages.Informations.T2_ConvertProject, "1.1", "1.2"), true);
			var toVersion = "1.2";
			var dtStart = DateTime.Now;
			XDocument doc = XDocument.Parse(serializedProject);
			foreach (var element in doc.Descendants("ProjectData"))
			{
				_Logger.Debug($"Replacing ProjectData entries...");
				foreach (var item in element.Descendants("item"))
				{
					XElement? arrayElement = null;
					XElement? oldElement = null;
					foreach (var subItem in item.Elements("value"))
					{
						if (!subItem.Elements("ArrayOfString").Any())
						{
							_Logger.Debug($"Replacing ProjectData.item.value node (string -> ArrayOfString.string)...");
							XElement str = new XElement(subItem.Element("string")!);
							arrayElement = new XElement("value", new XElement("ArrayOfString", str));
							oldElement = subItem;
							break;
						}
					}
					if (arrayElement is not null && oldElement is not null)
					{
						oldElement.ReplaceWith(arrayElement!);
					}

				}
				break;
			}
			var dtStop = DateTime.Now;
			_Logger.Info("Finished converting to Version 1.2");
			_Logger.Info($"Converting to 1.2 took {(dtStop - dtStart).TotalMinutes:0.00} min");
			// doc.ToString() returns the markup without an XML declaration.
			return (toVersion, doc.ToString());

		}

	}
}
