using ApplicationLogic.DataObjects;
using System;

namespace ApplicationLogic.ParameterSignatures
{
    [Serializable]
    public class ChartParameterSignature : BaseParameterSignature
    {
        public ChartLayoutDataObject ChartLayout { get; set; }

        public ChartParameterSignature()
        {
        }
    }
}
