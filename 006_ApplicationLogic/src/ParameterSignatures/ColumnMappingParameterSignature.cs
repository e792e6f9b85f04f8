using System;

namespace ApplicationLogic.ParameterSignatures
{
    [Serializable]
    public class ColumnMappingParameterSignature : BaseParameterSignature
    {
        /// <summary>
        /// The column types a mapping of this signature may take.
        /// </summary>
        public enum AllowedColumnTypes
        {
            All,
            StringOnly,
            NumberOnly,
            DateOnly,
            TimeOnly,
            GuidOnly,
            OnOff,
        }

        public AllowedColumnTypes AllowedColumnType { get; set; }

        public int MinColumns { get; set; }

        public int MaxColumns { get; set; }

        public bool CanFilter { get; set; }

        public bool CanSort { get; set; }

        public bool CanAggregate { get; set; }

        public bool IsImportMapping { get; set; }

        public ColumnMappingParameterSignature()
        {
        }
    }
}
