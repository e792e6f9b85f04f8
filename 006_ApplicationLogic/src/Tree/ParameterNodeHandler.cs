using ApplicationLogic.ParameterSignatures;
using System;
using System.Xml.Serialization;

namespace ApplicationLogic.Tree
{
    /// <summary>
    /// Shows one parameter of an app node in the tree. It keeps only the reference to the
    /// parameter (node ID and parameter name); the signature is looked up in the project.
    /// </summary>
    [Serializable]
    public class ParameterNodeHandler : BaseNodeHandler
    {
        public ParameterReference Reference { get; set; }

        // Empty constructor for the XML deserializer
        public ParameterNodeHandler() { }

        public ParameterNodeHandler(ParameterReference reference, Project project) : base(project)
        {
            Reference = reference;
        }

        /// <summary>
        /// The parameter's shown name; the name is the signature's own, so setting it changes nothing.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                BaseParameterSignature signature = Item as BaseParameterSignature;
                return string.IsNullOrWhiteSpace(signature?.DisplayName) ? Reference?.ItemID : signature.DisplayName;
            }
            set { }
        }

        /// <summary>
        /// The value of the first assignment, else the optional value; a sensitive value (e.g. a
        /// password) is not shown.
        /// </summary>
        public override string DisplayValue
        {
            get
            {
                BaseParameterSignature signature = Item as BaseParameterSignature;
                if (signature == null || signature.IsSensible)
                {
                    return string.Empty;
                }
                if (signature.IsAssigned)
                {
                    return signature.Assignments[0]?.FirstAssignedDataObject?.DisplayValue ?? string.Empty;
                }
                return signature.OptionalValue?.DisplayValue ?? string.Empty;
            }
        }

        public override byte[] DisplayImageBytes => [];

        public override byte[] LargeDisplayImageBytes => [];

        /// <summary>The referenced parameter signature, null while it is missing.</summary>
        [XmlIgnore]
        public override object Item => Reference?.GetParameterSignature(Project);

        public override void RebuildNodesAfterLoad(Project project, bool registerApp = true, bool assignNewLocalIDs = false)
        {
            Project = project;
            ItemNodeRebuild.Rebuild(this, Reference, project, registerApp, assignNewLocalIDs);
        }
    }
}
