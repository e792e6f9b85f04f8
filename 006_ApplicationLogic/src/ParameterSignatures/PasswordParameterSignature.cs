/*
 * Declares a password parameter holding TextDataObject values; it adds no value check, so any text
 * value passes validation.
 */
using ApplicationLogic.DataObjects;
using System;
using System.Xml.Serialization;

namespace ApplicationLogic.ParameterSignatures
{
    [Serializable]
    public class PasswordParameterSignature : BaseParameterSignature
    {
        [XmlIgnore]
        public override Type DataObjectType => typeof(TextDataObject);

        public PasswordParameterSignature()
        {
        }
    }
}
