using System;

namespace ApplicationLogic.ParameterSignatures
{
    [Serializable]
    public class DateParameterSignature : BaseParameterSignature
    {
        public DateParameterSignature()
        {
        }
    }
}
