using System;

namespace ApplicationLogic.DataObjects.ColumnMappingSettings.ImportMappings
{
    /// <summary>
    /// How a source column is imported: the target column's name and data type.
    /// </summary>
    [Serializable]
    public class ImportMappingSettings
    {
        public string TargetName { get; set; }

        public DataType TargetType { get; set; }

        public ImportMappingSettings()
        {
        }

        public ImportMappingSettings(string targetName, DataType targetType)
        {
            TargetName = targetName;
            TargetType = targetType;
        }
    }
}
