using ApplicationLogic.DataObjects;
using System;

namespace ApplicationLogic.ParameterSignatures
{
    [Serializable]
    public class TableLayoutParameterSignature : BaseParameterSignature
    {
        public TableLayoutParameterSignature()
        {
        }

        /// <summary>The value in force when nothing is assigned (the default or the user's).</summary>
        public BaseDataObject AssignOptionalValue(Project project)
        {
            throw new NotImplementedException();
        }
    }
}
