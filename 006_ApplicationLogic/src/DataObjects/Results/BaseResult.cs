using System;
using System.Xml.Serialization;

namespace ApplicationLogic.DataObjects.Results
{
    /// <summary>
    /// A result an app produced: its name, the data object that holds it and the reference by
    /// which other nodes and the project find it.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(TextResult))]
    [XmlInclude(typeof(TableReferenceResult))]
    [XmlInclude(typeof(ChartResult))]
    [XmlInclude(typeof(FileReferenceResult))]
    [XmlInclude(typeof(ExceptionResult))]
    public abstract class BaseResult
    {
        public string Name { get; set; }

        public string FunctionName { get; set; }

        public BaseDataObject DataObject { get; set; }

        public PropertyReference PropRef { get; set; }

        [XmlIgnore]
        public Project Project { get; set; }

        [XmlIgnore]
        public string DisplayName => throw new NotImplementedException();

        [XmlIgnore]
        public bool HasCustomDisplayName => throw new NotImplementedException();

        [XmlIgnore]
        public bool IsProjectResult => throw new NotImplementedException();

        [XmlIgnore]
        public bool IsExportResult => throw new NotImplementedException();

        public void SetPropertyReference(PropertyReference propertyReference)
        {
            PropRef = propertyReference;
        }
    }
}
