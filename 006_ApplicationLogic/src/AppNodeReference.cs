using ApplicationLogic.DataTypes.Validation;
using System;
using System.Xml.Serialization;

namespace ApplicationLogic
{
    /// <summary>
    /// Names an app node of the project by its local id.
    /// </summary>
    [Serializable]
    public class AppNodeReference : BaseReference
    {
        public string NodeID { get; set; }

        public AppNodeReference()
        {
        }

        public AppNodeReference(string nodeID)
        {
            NodeID = nodeID;
        }

        [XmlIgnore]
        public override bool IsNullReference => string.IsNullOrWhiteSpace(NodeID);

        /// <summary>
        /// OK when the project holds the node, ReferenceInvalid otherwise.
        /// </summary>
        public override ValidationStatus Validate(Project project)
        {
            if (IsNullReference || project?.GetAppNode(NodeID) == null)
            {
                return new ValidationStatus(ValidationStatus.ValidationCode.ReferenceInvalid, $"Node '{NodeID}' not found");
            }
            return new ValidationStatus(ValidationStatus.ValidationCode.OK);
        }

        /// <summary>
        /// The reference as text, which the project uses as a key (e.g. of result layouts and
        /// export setups).
        /// </summary>
        public override string ToString()
        {
            return NodeID ?? string.Empty;
        }

        public override bool Equals(object obj)
        {
            return obj is AppNodeReference other && other.GetType() == GetType() && string.Equals(other.NodeID, NodeID, StringComparison.Ordinal);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(GetType(), NodeID);
        }
    }
}
