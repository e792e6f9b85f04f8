using System;

namespace ApplicationLogic.ParameterSignatures
{
    [Serializable]
    public class ValueListParameterSignature : BaseParameterSignature
    {
        public bool OnlyAllowValuesFromValueList { get; set; }

        public ValueListParameterSignature()
        {
        }
    }
}
