using System;
using System.Xml.Serialization;

namespace ApplicationLogic.DataObjects.Results
{
    /// <summary>
    /// A result an app produced: its name, the data object that holds it and the reference by
    /// which other nodes and the project find it. The project decides its shown name (a result
    /// layout may rename it) and whether it is a project or an export result.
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

        protected BaseResult()
        {
        }

        protected BaseResult(string name, BaseDataObject dataObject, string functionName, Project project)
        {
            Name = name;
            DataObject = dataObject;
            FunctionName = functionName;
            Project = project;
        }

        /// <summary>
        /// The name a result layout of the project gives it, else its own name.
        /// </summary>
        [XmlIgnore]
        public string DisplayName
        {
            get
            {
                if (HasCustomDisplayName)
                {
                    return Project.GetResultLayoutDisplayName(PropRef).Trim();
                }
                return Name;
            }
        }

        [XmlIgnore]
        public bool HasCustomDisplayName => Project != null && PropRef != null && !PropRef.IsNullReference
            && !string.IsNullOrWhiteSpace(Project.GetResultLayoutDisplayName(PropRef));

        [XmlIgnore]
        public bool IsProjectResult => Project != null && Project.IsProjectResult(PropRef);

        [XmlIgnore]
        public bool IsExportResult => Project != null && Project.IsExportResult(PropRef);

        public void SetPropertyReference(PropertyReference propertyReference)
        {
            PropRef = propertyReference;
        }
    }
}
