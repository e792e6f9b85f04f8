/*
 * Enumerates the column data types for import mappings; XmlType makes XML serialization use the
 * name ImportDataType instead of DataType.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace ApplicationLogic.DataObjects.ColumnMappingSettings.ImportMappings
{
    /// <summary>
    /// Defines the import mapping data types.
    /// </summary>
    [XmlType("ImportDataType")]
    public enum DataType
    {
        [Description("T_Text")]
        Text,

        [Description("T_WholeNumber")]
        WholeNumber,

        [Description("T_RealNumber")]
        RealNumber,

        [Description("T_Date")]
        Date,

        [Description("T_Time")]
        Time,

        [Description("T_Boolean")]
        Bool,

        /// <summary>
        /// The Description string differs from the member name here, as it does for Bool.
        /// </summary>
        [Description("T_ID")]
        Guid,
    }
}
