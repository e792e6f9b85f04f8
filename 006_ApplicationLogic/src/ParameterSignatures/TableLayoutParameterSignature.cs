using ApplicationLogic.DataObjects;
using System;
using System.Linq;
using System.Xml.Serialization;

namespace ApplicationLogic.ParameterSignatures
{
    [Serializable]
    public class TableLayoutParameterSignature : BaseParameterSignature
    {
        [XmlIgnore]
        public override Type DataObjectType => typeof(TableLayoutDataObject);

        public TableLayoutParameterSignature()
        {
        }

        /// <summary>
        /// The value in force when nothing is assigned (the default or the user's): the layout the
        /// project's layout store keeps under the optional value's id, else the optional value,
        /// else a new empty layout. It becomes the optional value.
        /// </summary>
        public BaseDataObject AssignOptionalValue(Project project)
        {
            TableLayoutDataObject layout = OptionalValue as TableLayoutDataObject;
            TableLayoutDataObject stored = layout == null ? null
                : project?.TableLayoutStore?.Layouts?.FirstOrDefault(candidate => candidate != null && candidate.GlobalID == layout.GlobalID);
            OptionalValue = stored ?? layout ?? new TableLayoutDataObject();
            return OptionalValue;
        }
    }
}
