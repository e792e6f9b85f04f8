using System;

namespace ApplicationLogic.DataObjects.Results
{
    [Serializable]
    public class FileReferenceResult : BaseResult
    {
        public FileReferenceResult()
        {
        }
    }
}
