using ApplicationLogic.DataObjects;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;

namespace ApplicationLogic.ParameterSignatures
{
    /// <summary>
    /// A plain parameter that can carry a list of values to choose from (binding when
    /// OnlyAllowValuesFromValueList is set). The plain kinds (text, number, date, time) build on
    /// it and are assigned from command-line strings; on its own it holds a text.
    /// </summary>
    [Serializable]
    public class ValueListParameterSignature : BaseParameterSignature, IAssignableFromString
    {
        public List<ValueListItem> ValueList { get; set; } = new List<ValueListItem>();

        public bool OnlyAllowValuesFromValueList { get; set; }

        [XmlIgnore]
        public override Type DataObjectType => typeof(TextDataObject);

        public ValueListParameterSignature()
        {
        }

        /// <summary>The value a text stands for (parseFormat only given by the exact variants).</summary>
        protected virtual object ParseValue(string text, CultureInfo cult, string parseFormat)
        {
            return text ?? throw new ArgumentNullException(nameof(text));
        }

        /// <summary>A value of the kind's type; with a binding value list, one of its values.</summary>
        protected override bool IsValidValue(object value)
        {
            if (value == null || !IsValueOfKind(value))
            {
                return false;
            }
            return !OnlyAllowValuesFromValueList || ValueList == null || ValueList.Count == 0
                || ValueList.Any(item => item != null && Equals(item.Value, value));
        }

        protected virtual bool IsValueOfKind(object value)
        {
            return value is string;
        }

        public void AssignFromString(string value, Project project, CultureInfo? cult = null)
        {
            AssignFromStrings(new List<string> { value }, project, text => ParseValue(text, cult ?? CultureInfo.CurrentCulture, null));
        }

        public void AssignFromStringParseExact(string value, Project project, CultureInfo cult, string formatString)
        {
            AssignFromStrings(new List<string> { value }, project, text => ParseValue(text, cult, formatString));
        }

        public void AssignFromStringList(string listValue, string listDelimiter, Project project, CultureInfo? cult = null)
        {
            AssignFromStrings(SplitList(listValue, listDelimiter), project, text => ParseValue(text, cult ?? CultureInfo.CurrentCulture, null));
        }

        public void AssignFromStringListParseExact(string listValue, string listDelimiter, Project project, CultureInfo cult, string formatString)
        {
            AssignFromStrings(SplitList(listValue, listDelimiter), project, text => ParseValue(text, cult, formatString));
        }
    }
}
