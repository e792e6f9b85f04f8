using ApplicationLogic.DataTypes.Validation;
using ApplicationLogic.ParameterSignatures;
using ApplicationLogic.Tree;
using System;
using System.Linq;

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

        /// <summary>
        /// OK when the node's app declares the parameter, ReferenceInvalid otherwise.
        /// </summary>
        public override ValidationStatus Validate(Project project)
        {
            if (GetParameterSignature(project) == null)
            {
                return new ValidationStatus(ValidationStatus.ValidationCode.ReferenceInvalid, $"Parameter '{ItemID}' of node '{NodeID}' not found");
            }
            return new ValidationStatus(ValidationStatus.ValidationCode.OK);
        }

        /// <summary>The node's parameter signature named ItemID, null when there is none.</summary>
        public BaseParameterSignature GetParameterSignature(Project project)
        {
            if (IsNullReference)
            {
                return null;
            }
            AppNodeHandler node = project?.GetAppNode(NodeID);
            return node?.App?.ParameterSignatures?.FirstOrDefault(signature => signature != null && string.Equals(signature.Name, ItemID, StringComparison.Ordinal));
        }
    }
}
