namespace ApplicationLogic.DataObjects
{
    /// <summary>
    /// The kind of a chart (ChartLayoutDataObject.ChartType).
    /// </summary>
    public enum ChartType
    {
        Line,
        Bar,
        Area,
        Point,
        Pie,
    }
}
