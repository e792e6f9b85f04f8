using ApplicationLogic.DataObjects.ChartData;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using OAAppFrame.GeneralTypes;

namespace ApplicationLogic.DataObjects
{
    /// <summary>
    /// A chart: its series, which read their points from the table the reference names.
    /// </summary>
    [Serializable]
    public class ChartDataObject : BaseDataObject
    {
        [XmlIgnore]
        public Project Project { get; set; }

        public PropertyReference Reference { get; set; }

        public bool XAxisIsNumeric { get; set; }

        public SerializableDictionary<string, BaseDataSeries> DataSeries { get; set; } = new SerializableDictionary<string, BaseDataSeries>();

        public ChartDataObject()
        {
        }
    }
}
