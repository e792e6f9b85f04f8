using System;
using System.Xml.Serialization;

namespace ApplicationLogic.DataObjects.Results
{
    /// <summary>
    /// A table an app produced, with its layout.
    /// </summary>
    [Serializable]
    public class TableReferenceResult : BaseResult
    {
        public string TableName { get; set; }

        public string SourceParameter { get; set; }

        public TableLayoutDataObject Layout { get; set; }

        [XmlIgnore]
        public bool LayoutRefreshRequired { get; set; }

        public TableReferenceResult()
        {
        }
    }
}
