using System;

namespace ApplicationLogic.DataObjects.Results
{
    /// <summary>
    /// A result holding the error a run ended with.
    /// </summary>
    [Serializable]
    public class ExceptionResult : BaseResult
    {
        public ExceptionResult()
        {
        }

        public ExceptionResult(string name, BaseDataObject dataObject, string functionName, Project project)
            : base(name, dataObject, functionName, project)
        {
        }
    }
}
