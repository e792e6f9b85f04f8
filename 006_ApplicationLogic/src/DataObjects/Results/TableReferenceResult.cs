using System;
using System.Xml.Serialization;

namespace ApplicationLogic.DataObjects.Results
{
    /// <summary>
    /// A table an app produced (its data object names the table), with its layout and the
    /// parameter it came from.
    /// </summary>
    [Serializable]
    public class TableReferenceResult : BaseResult
    {
        [XmlIgnore]
        public string TableName => (DataObject as TableReferenceDataObject)?.TableName;

        public string SourceParameter { get; set; }

        public TableLayoutDataObject Layout { get; set; } = new TableLayoutDataObject();

        [XmlIgnore]
        public bool LayoutRefreshRequired { get; set; }

        public TableReferenceResult()
        {
        }

        public TableReferenceResult(string name, TableReferenceDataObject dataObject, TableLayoutDataObject layout, string functionName, string sourceParameter, Project project)
            : base(name, dataObject, functionName, project)
        {
            Layout = layout ?? new TableLayoutDataObject();
            SourceParameter = sourceParameter;
        }
    }
}
