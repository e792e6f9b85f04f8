namespace ApplicationLogic.DataObjects
{
    /// <summary>
    /// How a series of a chart is drawn (DataSeriesLayoutDataObject.SeriesType); the range kinds
    /// take two values per point, the stock kinds four.
    /// </summary>
    public enum ChartSeriesType
    {
        Line,
        Bar,
        Area,
        Point,
        RangeBar,
        RangeArea,
        Stock,
        CandleStick,
    }
}
