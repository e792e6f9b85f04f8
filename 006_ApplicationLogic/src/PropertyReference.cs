using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.DataTypes.Validation;
using ApplicationLogic.Tree;
using System;
using System.Linq;

namespace ApplicationLogic
{
    /// <summary>
    /// Names a result (or, where no result has the name, a property) of an app node.
    /// </summary>
    [Serializable]
    public class PropertyReference : ItemReference
    {
        public PropertyReference()
        {
        }

        public PropertyReference(string nodeID, string itemID) : base(nodeID, itemID)
        {
        }

        /// <summary>
        /// ReferenceInvalid when the node (or its app) is not in the project; ReferencedObjectMissing
        /// when the node holds neither a result nor a property of the name (e.g. not run yet);
        /// OK otherwise.
        /// </summary>
        public override ValidationStatus Validate(Project project)
        {
            AppNodeHandler node = IsNullReference ? null : project?.GetAppNode(NodeID);
            if (node?.App == null)
            {
                return new ValidationStatus(ValidationStatus.ValidationCode.ReferenceInvalid, $"Node '{NodeID}' not found");
            }
            if (GetCorrespondingResult(project) == null && GetCorrespondingProperty(project) == null)
            {
                return new ValidationStatus(ValidationStatus.ValidationCode.ReferencedObjectMissing, $"'{ItemID}' of node '{NodeID}' is not available");
            }
            return new ValidationStatus(ValidationStatus.ValidationCode.OK);
        }

        /// <summary>The node's result named ItemID, null when there is none.</summary>
        public BaseResult GetCorrespondingResult(Project project)
        {
            if (IsNullReference)
            {
                return null;
            }
            AppNodeHandler node = project?.GetAppNode(NodeID);
            return node?.App?.Results?.FirstOrDefault(result => result != null && string.Equals(result.Name, ItemID, StringComparison.Ordinal));
        }

        /// <summary>The node's property named ItemID, null when there is none.</summary>
        public BaseDataObject GetCorrespondingProperty(Project project)
        {
            if (IsNullReference)
            {
                return null;
            }
            AppNodeHandler node = project?.GetAppNode(NodeID);
            if (node?.App?.Properties != null && node.App.Properties.TryGetValue(ItemID, out BaseDataObject property))
            {
                return property;
            }
            return null;
        }
    }
}
