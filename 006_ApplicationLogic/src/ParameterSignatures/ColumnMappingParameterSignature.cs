using System;

namespace ApplicationLogic.ParameterSignatures
{
    [Serializable]
    public class ColumnMappingParameterSignature : BaseParameterSignature
    {
        public ColumnMappingParameterSignature()
        {
        }
    }
}
