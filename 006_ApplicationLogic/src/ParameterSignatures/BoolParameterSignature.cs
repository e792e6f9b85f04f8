/*
 * Declares a yes/no parameter kind whose assignments must hold BoolDataObject instances.
 */
using ApplicationLogic.DataObjects;
using System;
using System.Xml.Serialization;

namespace ApplicationLogic.ParameterSignatures
{
    /// <summary>
    /// A yes/no parameter (BoolDataObject).
    /// </summary>
    [Serializable]
    public class BoolParameterSignature : BaseParameterSignature
    {
        [XmlIgnore]
        public override Type DataObjectType => typeof(BoolDataObject);

        public BoolParameterSignature()
        {
        }

        protected override bool IsValidValue(object value)
        {
            // Only a boxed bool passes, so null or the string "true" is refused by AssignValue and
            // by validation.
            return value is bool;
        }
    }
}
