using System;

namespace ApplicationLogic.DataObjects.Results
{
    [Serializable]
    public class ExceptionResult : BaseResult
    {
        public ExceptionResult()
        {
        }
    }
}
