/*
 * Holds which columns of a referenced table an app works on, arranged as lanes of column settings,
 * and derives two read-only views from them. ColumnNames flattens the lanes into distinct names.
 * CriteriumDisplayString turns each lane's filters into text through GetCriteriumText, which
 * formats each filter type its own way and asks NeedsValue whether to show a compared value. Both
 * views skip null lanes and null settings. Project is not written to XML, so after deserialization
 * it stays null until it is assigned.
 */
using ApplicationLogic.Assignments;
using ApplicationLogic.DataObjects.ColumnMappingSettings.Filters;
using System;
using System.Globalization;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ApplicationLogic.DataObjects
{
    /// <summary>
    /// Which columns of a table (named by the reference to a table result) an app works on, in
    /// lanes, each column with its settings.
    /// </summary>
    [Serializable]
    public class ColumnMappingDataObject : PropertyReferenceDataObject
    {
        [XmlIgnore]
        public Project Project { get; set; }

        public string TableName { get; set; }

        /// <summary>
        /// Starts empty, but both derived properties also accept a null list or null lanes assigned
        /// later.
        /// </summary>
        public List<List<ColumnMappingSettings.ColumnMappingSettings>> ColumnLanes { get; set; } = new List<List<ColumnMappingSettings.ColumnMappingSettings>>();

        /// <summary>The names of the mapped columns over all lanes, each once, in lane order.</summary>
        [XmlIgnore]
        public List<string> ColumnNames => (ColumnLanes ?? new List<List<ColumnMappingSettings.ColumnMappingSettings>>())
            .SelectMany(lane => lane ?? new List<ColumnMappingSettings.ColumnMappingSettings>())
            .Where(settings => settings != null && !string.IsNullOrWhiteSpace(settings.ColumnName))
            .Select(settings => settings.ColumnName)
            .Distinct(StringComparer.Ordinal)
            .ToList();

        /// <summary>
        /// The filter criteria as text: within a lane the filtered columns are joined by AND, the
        /// lanes by OR, e.g. "(a Equal x AND b Greater 3) OR (c Null)". Empty without filters.
        /// </summary>
        [XmlIgnore]
        public string CriteriumDisplayString
        {
            get
            {
                List<string> lanes = new List<string>();
                // A null lane list yields no lanes, so the result is the empty string rather than
                // an exception.
                foreach (var lane in ColumnLanes ?? new List<List<ColumnMappingSettings.ColumnMappingSettings>>())
                {
                    // Only settings with a filter count. Trim removes the trailing space left when
                    // a criterion shows no value, e.g. column a with Null gives "a Null " and then
                    // "a Null".
                    List<string> parts = (lane ?? new List<ColumnMappingSettings.ColumnMappingSettings>())
                        .Where(settings => settings != null && settings.HasFilterSettings)
                        .Select(settings => $"{settings.ColumnName} {GetCriteriumText(settings.FilterSettings)}".Trim())
                        .ToList();
                    // Lanes without a filtered column add nothing, so no empty parentheses or
                    // dangling OR appear.
                    if (parts.Count > 0)
                    {
                        // Parentheses are dropped only for one lane holding one filter, e.g. "a
                        // Equal 'x'". ColumnLanes.Count also counts lanes without filters, so two
                        // lanes with one filter between them still give "(a Equal 'x')".
                        lanes.Add(parts.Count == 1 && ColumnLanes.Count == 1 ? parts[0] : "(" + string.Join(" AND ", parts) + ")");
                    }
                }
                return string.Join(" OR ", lanes);
            }
        }

        private static string GetCriteriumText(BaseFilterSettings filter)
        {
            // A reference assignment replaces the value with its reference in brackets. For any
            // other assignment this stays null and each case falls back to its own compare
            // property.
            string value = filter.Assignment is ReferenceAssignment reference ? $"[{reference.Reference}]" : null;
            switch (filter)
            {
                case TextFilterSettings text:
                    // The length criteria compare with CompareLength instead of the text and show
                    // it unquoted, e.g. "LongerThan 5".
                    if (text.Criteria is TextFilterSettings.FilterCriteria.LengthEquals or TextFilterSettings.FilterCriteria.LengthEqualsNot or TextFilterSettings.FilterCriteria.LongerThan or TextFilterSettings.FilterCriteria.ShorterThan)
                    {
                        return $"{text.Criteria} {value ?? text.CompareLength.ToString(CultureInfo.CurrentCulture)}";
                    }
                    // Other text criteria quote the text, e.g. "Contains 'abc'", unless NeedsValue
                    // says they take none.
                    return $"{text.Criteria} {value ?? (NeedsValue(text.Criteria.ToString()) ? $"'{text.CompareValue}'" : string.Empty)}";
                case LongFilterSettings number:
                    // Numbers use the current culture, so 1.5 may show as "1,5" on some systems.
                    return $"{number.Criteria} {value ?? (NeedsValue(number.Criteria.ToString()) ? number.CompareValue.ToString(CultureInfo.CurrentCulture) : string.Empty)}";
                case DecimalFilterSettings number:
                    return $"{number.Criteria} {value ?? (NeedsValue(number.Criteria.ToString()) ? number.CompareValue.ToString(CultureInfo.CurrentCulture) : string.Empty)}";
                case DateFilterSettings date:
                    // These criteria compare with CompareNumber, shown as an integer.
                    if (date.Criteria is DateFilterSettings.FilterCriteria.DayOfWeek or DateFilterSettings.FilterCriteria.DayOfMonth or DateFilterSettings.FilterCriteria.Month)
                    {
                        return $"{date.Criteria} {value ?? date.CompareNumber.ToString(CultureInfo.CurrentCulture)}";
                    }
                    // Time filters show only the time of day; date filters show the full moment in
                    // the current culture.
                    string moment = date is TimeFilterSettings ? date.CompareValue.TimeOfDay.ToString() : date.CompareValue.ToString(CultureInfo.CurrentCulture);
                    // EndOfMonth is shown without a value, like the criteria NeedsValue rejects.
                    return $"{date.Criteria} {value ?? (NeedsValue(date.Criteria.ToString()) && date.Criteria != DateFilterSettings.FilterCriteria.EndOfMonth ? moment : string.Empty)}";
                case BoolFilterSettings flag:
                    // Only Reference shows a value. Without a reference assignment, value is null
                    // and the caller's Trim removes the trailing space.
                    return flag.Criteria == BoolFilterSettings.FilterCriteria.Reference ? $"{flag.Criteria} {value}" : flag.Criteria.ToString();
                // A filter kind with no case here shows only its column name.
                default:
                    return string.Empty;
            }
        }

        /// <summary>Criteria such as Null, NotNull or IsNumeric compare with no value.</summary>
        private static bool NeedsValue(string criteria)
        {
            // Matching on the enum's name lets one check serve the text, number and date criteria.
            return criteria is not ("Null" or "NotNull" or "IsNumeric" or "IsNotNumeric" or "IsDate" or "IsNotDate");
        }

        public ColumnMappingDataObject()
        {
        }

        public ColumnMappingDataObject(Project project, PropertyReference reference)
        {
            Project = project;
            Reference = reference;
        }
    }
}
