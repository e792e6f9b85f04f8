namespace ApplicationLogic.DataObjects
{
    /// <summary>
    /// Defines the position of a chart legend.
    /// </summary>
    public enum ChartLegendPosition
    {
        /// <summary>
        /// Places the legend in the right top position.
        /// </summary>
        RightTop,
        /// <summary>
        /// Places the legend outside the available area in the top position.
        /// </summary>
        TopOutside,
        /// <summary>
        /// Places the legend outside the available area in the bottom position.
        /// </summary>
        BottomOutside,
        /// <summary>
        /// Places the legend outside the available area in the left position.
        /// </summary>
        LeftOutside,
        /// <summary>
        /// Places the legend outside the available area in the right position.
        /// </summary>
        RightOutside,
        /// <summary>
        /// Places the legend in the left top position.
        /// </summary>
        LeftTop,
        /// <summary>
        /// Places the legend in the left bottom position.
        /// </summary>
        LeftBottom,
        /// <summary>
        /// Places the legend in the right bottom position.
        /// </summary>
        RightBottom
    }
}
