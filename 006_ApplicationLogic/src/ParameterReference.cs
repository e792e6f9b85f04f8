using ApplicationLogic.DataTypes.Validation;
using ApplicationLogic.ParameterSignatures;
using System;

namespace ApplicationLogic
{
    /// <summary>
    /// Names a parameter (signature) of an app node.
    /// </summary>
    [Serializable]
    public class ParameterReference : ItemReference
    {
        public ParameterReference()
        {
        }

        public ParameterReference(string nodeID, string itemID) : base(nodeID, itemID)
        {
        }

        public override ValidationStatus Validate(Project project)
        {
            throw new NotImplementedException();
        }

        public BaseParameterSignature GetParameterSignature(Project project)
        {
            throw new NotImplementedException();
        }
    }
}
