using System;
using System.Xml.Serialization;

namespace ApplicationLogic.DataObjects
{
    /// <summary>
    /// A file reference handed to a script: its path resolved against the project.
    /// </summary>
    [Serializable]
    public class FileReferenceExpandedDataObject : FileReferenceDataObject
    {
        [XmlIgnore]
        public Project Project { get; set; }

        public FileReferenceExpandedDataObject()
        {
        }

        public FileReferenceExpandedDataObject(Project project)
        {
            Project = project;
        }
    }
}
