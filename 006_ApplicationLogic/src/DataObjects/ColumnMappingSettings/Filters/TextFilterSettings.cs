/*
 * Filters text columns. The criterion selects the test, and the compared value is kept in the
 * inherited assignment: as text, or as a number for the length criteria. CaseSensitive and
 * TrimText are stored alongside.
 */
using System;
using System.Xml.Serialization;

namespace ApplicationLogic.DataObjects.ColumnMappingSettings.Filters
{
    [Serializable]
    public class TextFilterSettings : BaseFilterSettings
    {
        [XmlType("TextFilterFilterCriteria")]
        public enum FilterCriteria
        {
            Equal,
            NotEqual,
            Contains,
            ContainsNot,
            StartsWith,
            NotStartsWith,
            EndsWith,
            NotEndsWith,
            SoundsLike,
            ContainsTextThatSoundsLike,
            SoundsNotLike,
            DoesNotContainTextThatSoundsLike,
            Regex,
            LengthEquals,
            LengthEqualsNot,
            LongerThan,
            ShorterThan,
            Null,
            NotNull,
            IsNumeric,
            IsNotNumeric,
            IsDate,
            IsNotDate,
        }

        public FilterCriteria Criteria { get; set; }

        /// <summary>The text compared with (a TextDataObject of the assignment).</summary>
        [XmlIgnore]
        public string CompareValue
        {
            // No stored text, e.g. after CompareLength was set, reads as empty rather than null.
            get => CompareDataObjectValue as string ?? string.Empty;
            set => SetCompareDataObject(new TextDataObject(value));
        }

        /// <summary>The length compared with by the length criteria (a NumberDataObject of the assignment).</summary>
        [XmlIgnore]
        public int CompareLength
        {
            // The stored decimal is cast to int, which drops any fraction; reads 0 when no number
            // is held.
            get => CompareDataObjectValue is decimal length ? (int)length : 0;
            // Setting this replaces the text set through CompareValue, because both write the same
            // assignment.
            set => SetCompareDataObject(new NumberDataObject(value));
        }

        public bool CaseSensitive { get; set; }

        public bool TrimText { get; set; }
    }
}
