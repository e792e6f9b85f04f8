using ApplicationLogic.DataObjects.Results;
using System;
using System.Xml.Serialization;

namespace ApplicationLogic.Tree
{
    /// <summary>
    /// Shows one result of an app node in the tree. It keeps only the reference to the result
    /// (node ID and result name); the result itself is looked up in the project.
    /// </summary>
    [Serializable]
    public class ResultNodeHandler : BaseNodeHandler
    {
        public PropertyReference Reference { get; set; }

        // Empty constructor for the XML deserializer
        public ResultNodeHandler() { }

        public ResultNodeHandler(PropertyReference reference, Project project) : base(project)
        {
            Reference = reference;
        }

        /// <summary>
        /// The result's shown name; the name is the result's own, so setting it changes nothing.
        /// </summary>
        public override string DisplayName { get => (Item as BaseResult)?.DisplayName ?? Reference?.ItemID; set { } }

        public override string DisplayValue => (Item as BaseResult)?.DataObject?.DisplayValue ?? string.Empty;

        public override byte[] DisplayImageBytes => [];

        public override byte[] LargeDisplayImageBytes => [];

        /// <summary>The referenced result, null while it is missing.</summary>
        [XmlIgnore]
        public override object Item => Reference?.GetCorrespondingResult(Project);

        /// <summary>
        /// Attaches the node to the project; with new local IDs, the reference follows the
        /// replaced ID of its app node.
        /// </summary>
        public override void RebuildNodesAfterLoad(Project project, bool registerApp = true, bool assignNewLocalIDs = false)
        {
            Project = project;
            ItemNodeRebuild.Rebuild(this, Reference, project, registerApp, assignNewLocalIDs);
        }
    }

    /// <summary>What the three item nodes (result, parameter, property) do after a load or copy.</summary>
    internal static class ItemNodeRebuild
    {
        internal static void Rebuild(BaseNodeHandler node, ItemReference reference, Project project, bool registerApp, bool assignNewLocalIDs)
        {
            if (assignNewLocalIDs && reference != null)
            {
                string newID = project?.GetNodeIDReplacement(reference.NodeID);
                if (newID != null)
                {
                    reference.NodeID = newID;
                }
            }

            foreach (BaseNodeHandler child in node.Children)
            {
                child.ParentHandler = node;
                child.RebuildNodesAfterLoad(project, registerApp, assignNewLocalIDs);
            }
        }
    }
}
