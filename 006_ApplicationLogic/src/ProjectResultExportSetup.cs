using System.ComponentModel;

namespace ApplicationLogic
{
    /// <summary>
    /// How table exports are serialized.
    /// </summary>
    public enum ProjectResultExportSetupTableType
    {
        CSV,
        JSON,
        OATable
    }

    /// <summary>
    /// How chart snapshots are materialized.
    /// </summary>
    public enum ProjectResultExportSetupChartType
    {
        CSV,
        JSON,
        PNG,
        ContainerFile
    }

    /// <summary>
    /// Named chart image presets.
    /// </summary>
    [TypeConverter(typeof(ProjectResultExportSetupChartSizeConverter))]
    public enum ProjectResultExportSetupChartSize
    {
        /// <summary>
        /// Each name encodes width by height in pixels, e.g. Medium is 1280 by 800; all presets
        /// keep a 16:10 ratio.
        /// </summary>
        Small_640x400,
        Medium_1280x800,
        Large_1920x1200,
        ExtraLarge_2560x1600,
    }
}
