using System;

namespace ApplicationLogic.ParameterSignatures
{
    [Serializable]
    public class ValueListParameterSignature : BaseParameterSignature
    {
        public ValueListParameterSignature()
        {
        }
    }
}
