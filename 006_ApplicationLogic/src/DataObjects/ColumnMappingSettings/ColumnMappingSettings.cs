using ApplicationLogic.DataObjects.ColumnMappingSettings.Aggregates;
using ApplicationLogic.DataObjects.ColumnMappingSettings.Filters;
using ApplicationLogic.DataObjects.ColumnMappingSettings.ImportMappings;
using ApplicationLogic.DataTypes.DataObjects.ColumnMappingSettings.Sort;
using System;
using System.Xml.Serialization;

namespace ApplicationLogic.DataObjects.ColumnMappingSettings
{
    /// <summary>
    /// The settings of one mapped column: its name and, each optional, how it is aggregated,
    /// filtered, sorted and imported.
    /// </summary>
    [Serializable]
    public class ColumnMappingSettings
    {
        public string ColumnName { get; set; }

        public BaseAggregateSettings AggregateSettings { get; set; }

        public BaseFilterSettings FilterSettings { get; set; }

        public SortSettings SortSettings { get; set; }

        public ImportMappingSettings ImportMappingSettings { get; set; }

        [XmlIgnore]
        public bool HasAggregateSettings => AggregateSettings != null;

        [XmlIgnore]
        public bool HasFilterSettings => FilterSettings != null;

        [XmlIgnore]
        public bool HasSortSettings => SortSettings != null;

        [XmlIgnore]
        public bool HasImportMappingSettings => ImportMappingSettings != null;

        public ColumnMappingSettings()
        {
        }

        public ColumnMappingSettings(string columnName)
        {
            ColumnName = columnName;
        }

        public ColumnMappingSettings Clone()
        {
            throw new NotImplementedException();
        }

        public void RebuildAfterLoad(Project project)
        {
            throw new NotImplementedException();
        }
    }
}
