using System;
using System.Collections.Generic;

namespace ApplicationLogic.DataObjects
{
    /// <summary>
    /// The parameters of a drill-down function call, kept for persistence (one of the
    /// application's extra types).
    /// </summary>
    [Serializable]
    public class DrilldownParameterContainer
    {
        public string FunctionName { get; set; }

        public List<object> Parameters { get; set; } = new List<object>();
    }
}
