using System;

namespace ApplicationLogic.ParameterSignatures
{
    [Serializable]
    public class PasswordParameterSignature : BaseParameterSignature
    {
        public PasswordParameterSignature()
        {
        }
    }
}
