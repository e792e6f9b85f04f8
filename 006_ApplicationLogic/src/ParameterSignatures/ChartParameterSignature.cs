/*
 * Declares a chart parameter whose assignments must hold ChartDataObject instances, with a
 * separate ChartLayout value that this class stores but does not check.
 */
using ApplicationLogic.DataObjects;
using System;
using System.Xml.Serialization;

namespace ApplicationLogic.ParameterSignatures
{
    [Serializable]
    public class ChartParameterSignature : BaseParameterSignature
    {
        [XmlIgnore]
        public override Type DataObjectType => typeof(ChartDataObject);

        public ChartLayoutDataObject ChartLayout { get; set; }

        public ChartParameterSignature()
        {
        }
    }
}
