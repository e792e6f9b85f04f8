using System;

namespace ApplicationLogic.DataObjects.ColumnMappingSettings.ImportMappings
{
    /// <summary>
    /// How a source column is imported: its position in the source, the target column's name,
    /// position and data type, and the format its values are read with.
    /// </summary>
    [Serializable]
    public class ImportMappingSettings
    {
        public int SourceColumnPosition { get; set; }

        public string DestColumnName { get; set; }

        public int DestColumnPosition { get; set; }

        public DataType DestinationType { get; set; }

        public string DataFormat { get; set; }

        public ImportMappingSettings()
        {
        }

        public ImportMappingSettings(string destColumnName, DataType destinationType)
        {
            DestColumnName = destColumnName;
            DestinationType = destinationType;
        }
    }
}
