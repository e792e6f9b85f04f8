using ApplicationLogic.DataTypes.Validation;

namespace ApplicationLogic.Exceptions
{
    /// <summary>
    /// A validation that failed, carrying its status (and so its code).
    /// </summary>
    public class ValidationException : OAException
    {
        public ValidationStatus Status { get; }

        public ValidationStatus.ValidationCode Code => Status.Code;

        public ValidationException(ValidationStatus status) : base(status.Message, 100)
        {
            Status = status;
        }
    }
}
