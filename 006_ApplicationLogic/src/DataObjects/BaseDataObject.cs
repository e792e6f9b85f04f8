using System;
using System.Globalization;
using System.Xml.Serialization;

namespace ApplicationLogic.DataObjects
{
    /// <summary>
    /// A value an app takes (as a parameter) or gives (as a result or property): its value and
    /// the text it is shown with. XmlSerializer writes the kinds through the XmlInclude list.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(TextDataObject))]
    [XmlInclude(typeof(FreezableTextDataObject))]
    [XmlInclude(typeof(FileReferenceDataObject))]
    [XmlInclude(typeof(FileReferenceExpandedDataObject))]
    [XmlInclude(typeof(TableReferenceDataObject))]
    [XmlInclude(typeof(PropertyReferenceDataObject))]
    [XmlInclude(typeof(ExceptionDataObject))]
    [XmlInclude(typeof(NumberDataObject))]
    [XmlInclude(typeof(DateDataObject))]
    [XmlInclude(typeof(TimeDataObject))]
    [XmlInclude(typeof(BoolDataObject))]
    [XmlInclude(typeof(ChartDataObject))]
    [XmlInclude(typeof(ChartLayoutDataObject))]
    [XmlInclude(typeof(DataSeriesLayoutDataObject))]
    [XmlInclude(typeof(TableLayoutDataObject))]
    [XmlInclude(typeof(ColumnLayoutDataObject))]
    [XmlInclude(typeof(ResultLayoutDataObject))]
    [XmlInclude(typeof(ColumnMappingDataObject))]
    public abstract class BaseDataObject
    {
        private string _DisplayValue;

        public virtual object Value { get; set; }

        /// <summary>
        /// The text set for the value; without one, the value as text (empty for null).
        /// </summary>
        public virtual string DisplayValue
        {
            get => _DisplayValue ?? Convert.ToString(Value, CultureInfo.CurrentCulture) ?? string.Empty;
            set => _DisplayValue = value;
        }

        protected BaseDataObject()
        {
        }

        protected BaseDataObject(object value)
        {
            Value = value;
        }
    }
}
