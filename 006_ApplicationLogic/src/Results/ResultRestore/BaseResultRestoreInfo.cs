using System;
using System.Xml.Serialization;

namespace ApplicationLogic.Results.ResultRestore
{
    /// <summary>
    /// What is needed to restore one result of a frozen app: the node and result it belongs to
    /// and its place among the node's results. Two infos are equal when they are of the same type
    /// and name the same node and result.
    /// </summary>
    [Serializable()]
    [XmlInclude(typeof(TableResultRestoreInfo))]
    [XmlInclude(typeof(ChartResultRestoreInfo))]
    [XmlInclude(typeof(TextResultRestoreInfo))]
    [XmlInclude(typeof(ShadowTableRestoreInfo))]
    public abstract class BaseResultRestoreInfo
    {
        public string NodeID
        {
            get; set;
        }

        public string ResultName
        {
            get; set;
        }

        /// <summary>
        /// The position among the node's results; restoring runs in this order.
        /// </summary>
        public int Index
        {
            get; set;
        }

        protected BaseResultRestoreInfo()
        {
        }

        protected BaseResultRestoreInfo(string nodeId, string resultName)
        {
            this.NodeID = nodeId;
            this.ResultName = resultName;
        }

        public override bool Equals(object obj)
        {
            return obj is BaseResultRestoreInfo other
                && other.GetType() == this.GetType()
                && string.Equals(other.NodeID, this.NodeID, StringComparison.Ordinal)
                && string.Equals(other.ResultName, this.ResultName, StringComparison.Ordinal);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(GetType(), NodeID, ResultName);
        }
    }
}
