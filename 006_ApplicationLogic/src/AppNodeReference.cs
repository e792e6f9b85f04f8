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

        public override ValidationStatus Validate(Project project)
        {
            throw new NotImplementedException();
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
