using ApplicationLogic.DataObjects.Results;
using System;
using System.Collections.Generic;

namespace ApplicationLogic.Results
{
    /// <summary>
    /// What a drill-down function call gives back: the function's return value and the results it
    /// created.
    /// </summary>
    public class FunctionCallResult
    {
        public string FunctionName { get; set; }

        public object ReturnValue { get; set; }

        public List<BaseResult> Results { get; set; } = new List<BaseResult>();

        public FunctionCallResult()
        {
        }

        public FunctionCallResult(string functionName, object returnValue)
        {
            FunctionName = functionName;
            ReturnValue = returnValue;
        }
    }
}
