using System;

namespace ApplicationLogic.DataObjects.Results
{
    [Serializable]
    public class TextResult : BaseResult
    {
        public TextResult()
        {
        }
    }
}
