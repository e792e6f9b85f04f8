using ApplicationLogic.DataObjects;
using System;
using System.Xml.Serialization;

namespace ApplicationLogic.ParameterSignatures
{
    /// <summary>
    /// A table produced by an earlier app (TableReferenceDataObject), assigned by a reference to
    /// its table result.
    /// </summary>
    [Serializable]
    public class TableReferenceParameterSignature : BaseParameterSignature
    {
        [XmlIgnore]
        public override Type DataObjectType => typeof(TableReferenceDataObject);

        public TableReferenceParameterSignature()
        {
        }
    }
}
