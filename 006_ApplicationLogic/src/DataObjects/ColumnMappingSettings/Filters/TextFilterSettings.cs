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

        public string CompareValue { get; set; } = string.Empty;

        public int CompareLength { get; set; }

        public bool CaseSensitive { get; set; }

        public bool TrimText { get; set; }
    }
}
