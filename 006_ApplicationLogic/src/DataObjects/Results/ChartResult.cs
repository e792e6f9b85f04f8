using System;

namespace ApplicationLogic.DataObjects.Results
{
    /// <summary>
    /// A chart an app produced (its data object holds the series), with its layout.
    /// </summary>
    [Serializable]
    public class ChartResult : BaseResult
    {
        public ChartLayoutDataObject Layout { get; set; }

        public ChartResult()
        {
        }

        public ChartResult(string name, ChartDataObject dataObject, ChartLayoutDataObject layout, string functionName, Project project)
            : base(name, dataObject, functionName, project)
        {
            Layout = layout;
        }
    }
}
