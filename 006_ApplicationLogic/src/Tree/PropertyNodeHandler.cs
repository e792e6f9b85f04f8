using ApplicationLogic.DataObjects;
using System;
using System.Xml.Serialization;

namespace ApplicationLogic.Tree
{
    /// <summary>
    /// Shows one property (a named data object an app set) of an app node in the tree. It keeps
    /// only the reference (node ID and property name); the property is looked up in the project.
    /// </summary>
    [Serializable]
    public class PropertyNodeHandler : BaseNodeHandler
    {
        public PropertyReference Reference { get; set; }

        // Empty constructor for the XML deserializer
        public PropertyNodeHandler() { }

        public PropertyNodeHandler(PropertyReference reference, Project project) : base(project)
        {
            Reference = reference;
        }

        /// <summary>
        /// The property's name; it is the key under which the app keeps it, so setting it changes
        /// nothing.
        /// </summary>
        public override string DisplayName { get => Reference?.ItemID; set { } }

        public override string DisplayValue => (Item as BaseDataObject)?.DisplayValue ?? string.Empty;

        public override byte[] DisplayImageBytes => [];

        public override byte[] LargeDisplayImageBytes => [];

        /// <summary>The referenced property, null while it is missing.</summary>
        [XmlIgnore]
        public override object Item => Reference?.GetCorrespondingProperty(Project);

        public override void RebuildNodesAfterLoad(Project project, bool registerApp = true, bool assignNewLocalIDs = false)
        {
            Project = project;
            ItemNodeRebuild.Rebuild(this, Reference, project, registerApp, assignNewLocalIDs);
        }
    }
}
