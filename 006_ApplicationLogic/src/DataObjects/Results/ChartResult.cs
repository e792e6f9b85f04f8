using System;

namespace ApplicationLogic.DataObjects.Results
{
    /// <summary>
    /// A chart an app produced, with its layout.
    /// </summary>
    [Serializable]
    public class ChartResult : BaseResult
    {
        public ChartLayoutDataObject Layout { get; set; }

        public ChartResult()
        {
        }
    }
}
