using System;

namespace ApplicationLogic.ParameterSignatures
{
    [Serializable]
    public class TimeParameterSignature : BaseParameterSignature
    {
        public TimeParameterSignature()
        {
        }
    }
}
