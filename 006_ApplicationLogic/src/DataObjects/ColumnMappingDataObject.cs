using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ApplicationLogic.DataObjects
{
    /// <summary>
    /// Which columns of a table (named by a reference) an app works on, each with its settings.
    /// </summary>
    [Serializable]
    public class ColumnMappingDataObject : BaseDataObject
    {
        public string TableName { get; set; }

        public List<List<ColumnMappingSettings.ColumnMappingSettings>> ColumnLanes { get; set; } = new List<List<ColumnMappingSettings.ColumnMappingSettings>>();

        public ColumnMappingDataObject()
        {
        }
    }
}
