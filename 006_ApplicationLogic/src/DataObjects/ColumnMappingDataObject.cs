using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ApplicationLogic.DataObjects
{
    /// <summary>
    /// Which columns of a table (named by the reference to a table result) an app works on, in
    /// lanes, each column with its settings.
    /// </summary>
    [Serializable]
    public class ColumnMappingDataObject : PropertyReferenceDataObject
    {
        [XmlIgnore]
        public Project Project { get; set; }

        public string TableName { get; set; }

        public List<List<ColumnMappingSettings.ColumnMappingSettings>> ColumnLanes { get; set; } = new List<List<ColumnMappingSettings.ColumnMappingSettings>>();

        [XmlIgnore]
        public List<string> ColumnNames => throw new NotImplementedException();

        [XmlIgnore]
        public string CriteriumDisplayString => throw new NotImplementedException();

        public ColumnMappingDataObject()
        {
        }

        public ColumnMappingDataObject(Project project, PropertyReference reference)
        {
            Project = project;
            Reference = reference;
        }
    }
}
