/*
 * Declares a decimal number parameter that takes value-list binding and string assignment from
 * ValueListParameterSignature and supplies only the parsing and the type check.
 */
using ApplicationLogic.DataObjects;
using System;
using System.Globalization;
using System.Xml.Serialization;

namespace ApplicationLogic.ParameterSignatures
{
    /// <summary>
    /// A number parameter (NumberDataObject holding a decimal), parsed in the given culture.
    /// </summary>
    [Serializable]
    public class NumberParameterSignature : ValueListParameterSignature
    {
        [XmlIgnore]
        public override Type DataObjectType => typeof(NumberDataObject);

        public NumberParameterSignature()
        {
        }

        protected override object ParseValue(string text, CultureInfo cult, string parseFormat)
        {
            // NumberStyles.Number accepts the culture's sign, group and decimal separators but no
            // exponent; parseFormat is ignored.
            return decimal.Parse(text, NumberStyles.Number, cult);
        }

        protected override bool IsValueOfKind(object value)
        {
            return value is decimal;
        }
    }
}
