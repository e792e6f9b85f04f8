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

        /// <summary>
        /// A deep copy, made the way the project file keeps the settings (XML); the copy's filter
        /// assignment has no project until RebuildAfterLoad.
        /// </summary>
        public ColumnMappingSettings Clone()
        {
            return (ColumnMappingSettings)OAAppFrame.Common.XMLFunctions.StringToObject(
                OAAppFrame.Common.XMLFunctions.ObjectToString(this, null), typeof(ColumnMappingSettings));
        }

        /// <summary>Gives the filter's assignment the project it resolves its reference in.</summary>
        public void RebuildAfterLoad(Project project)
        {
            if (FilterSettings?.Assignment != null)
            {
                FilterSettings.Assignment.Project = project;
            }
        }
    }
}
