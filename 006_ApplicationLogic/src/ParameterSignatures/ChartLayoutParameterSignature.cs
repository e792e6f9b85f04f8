using ApplicationLogic.DataObjects;
using System;
using System.Xml.Serialization;

namespace ApplicationLogic.ParameterSignatures
{
    [Serializable]
    public class ChartLayoutParameterSignature : BaseParameterSignature
    {
        [XmlIgnore]
        public override Type DataObjectType => typeof(ChartLayoutDataObject);

        public ChartLayoutParameterSignature()
        {
        }

        /// <summary>
        /// The value in force when nothing is assigned (the default or the user's): the optional
        /// value, else a new default layout, which becomes the optional value.
        /// </summary>
        public BaseDataObject AssignOptionalValue(Project project)
        {
            OptionalValue ??= new ChartLayoutDataObject();
            return OptionalValue;
        }
    }
}
