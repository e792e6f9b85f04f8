using System;
using System.Collections.Generic;

namespace ApplicationLogic
{
    /// <summary>
    /// A table grid drawn over a page (PDF table template): the rectangle and the relative
    /// positions of the column and row separators.
    /// </summary>
    [Serializable]
    public class VisualTableCoordsContainer
    {
        public double[] RectTopLeftXY { get; set; } = new double[2];

        public double[] RectBottomRightXY { get; set; } = new double[2];

        public List<double> ColSepValuesRelativeSorted { get; set; } = new List<double>();

        public List<double> RowSepValuesRelativeSorted { get; set; } = new List<double>();
    }
}
