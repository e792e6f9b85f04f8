using ApplicationLogic.DataObjects;
using System;
using System.Globalization;
using System.Xml.Serialization;

namespace ApplicationLogic.ParameterSignatures
{
    /// <summary>
    /// A date parameter (DateDataObject holding a DateTime), parsed in the given culture or
    /// exactly with a parse format.
    /// </summary>
    [Serializable]
    public class DateParameterSignature : ValueListParameterSignature
    {
        [XmlIgnore]
        public override Type DataObjectType => typeof(DateDataObject);

        public DateParameterSignature()
        {
        }

        protected override object ParseValue(string text, CultureInfo cult, string parseFormat)
        {
            return parseFormat == null
                ? DateTime.Parse(text, cult)
                : DateTime.ParseExact(text, parseFormat, cult);
        }

        protected override bool IsValueOfKind(object value)
        {
            return value is DateTime;
        }
    }
}
