using ApplicationLogic.DataObjects;
using System;
using System.Globalization;
using System.Xml.Serialization;

namespace ApplicationLogic.ParameterSignatures
{
    /// <summary>
    /// A time parameter (TimeDataObject holding the time of day on DateTime.MinValue), parsed in
    /// the given culture or exactly with a parse format.
    /// </summary>
    [Serializable]
    public class TimeParameterSignature : DateParameterSignature
    {
        [XmlIgnore]
        public override Type DataObjectType => typeof(TimeDataObject);

        public TimeParameterSignature()
        {
        }

        protected override object ParseValue(string text, CultureInfo cult, string parseFormat)
        {
            return DateTime.MinValue.Add(((DateTime)base.ParseValue(text, cult, parseFormat)).TimeOfDay);
        }
    }
}
