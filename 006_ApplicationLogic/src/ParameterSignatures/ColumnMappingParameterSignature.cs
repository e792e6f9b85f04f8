/*
 * Declares a column-mapping parameter whose assignments hold ColumnMappingDataObject instances,
 * with settings for the allowed column type, the column counts and the filter, sort and aggregate
 * options. Validation runs the base checks first and then requires each mapping to select at least
 * MinColumns columns; MaxColumns, AllowedColumnType and the option flags are only stored by this
 * class.
 */
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataTypes.Validation;
using System;
using System.Linq;
using System.Xml.Serialization;

namespace ApplicationLogic.ParameterSignatures
{
    [Serializable]
    public class ColumnMappingParameterSignature : BaseParameterSignature
    {
        [XmlIgnore]
        public override Type DataObjectType => typeof(ColumnMappingDataObject);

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

        /// <summary>
        /// Beyond the checks of every signature: each mapping selects at least MinColumns columns.
        /// </summary>
        public override ValidationStatus ValidateAssignments()
        {
            // The base checks run first, so a missing, surplus or unfitting assignment is reported
            // before any column count is looked at.
            ValidationStatus status = base.ValidateAssignments();
            if (status.Code != ValidationStatus.ValidationCode.OK)
            {
                return status;
            }
            // OfType skips assignments whose first data object is null or not a
            // ColumnMappingDataObject. With MinColumns 2, a mapping of one column fails here.
            foreach (ColumnMappingDataObject mapping in Assignments.Select(assignment => assignment.FirstAssignedDataObject).OfType<ColumnMappingDataObject>())
            {
                if (mapping.ColumnNames.Count < MinColumns)
                {
                    return new ValidationStatus(ValidationStatus.ValidationCode.InvalidValue,
                        string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_ParamCheck_NotEnoughColumnsSelected, string.IsNullOrWhiteSpace(DisplayName) ? Name : DisplayName, MinColumns));
                }
            }
            return status;
        }
    }
}
