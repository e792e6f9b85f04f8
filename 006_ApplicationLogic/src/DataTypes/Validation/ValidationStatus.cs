namespace ApplicationLogic.DataTypes.Validation
{
    /// <summary>
    /// The outcome of a validation: a code and a message for the user.
    /// </summary>
    public class ValidationStatus
    {
        public enum ValidationCode
        {
            OK,
            /// <summary>The name the MCP tools use for OK.</summary>
            Valid = OK,
            HasDefaultValueUsed,
            NotAssigned,
            TooManyValues,
            InvalidValue,
            ReferenceInvalid,
            ReferencedObjectMissing,
            DefinedResourceEmpty,
        }

        public ValidationCode Code { get; set; }
        public string Message { get; set; }

        public bool IsValid => Code == ValidationCode.OK || Code == ValidationCode.HasDefaultValueUsed;

        public ValidationStatus()
        {
        }

        public ValidationStatus(ValidationCode code, string message = "")
        {
            Code = code;
            Message = message ?? string.Empty;
        }
    }
}
