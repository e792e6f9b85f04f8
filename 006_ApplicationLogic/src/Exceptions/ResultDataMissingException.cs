using System;

namespace ApplicationLogic.Exceptions
{
    /// <summary>
    /// A step failed because result data of steps before it is gone; Detail lists those steps.
    /// </summary>
    public class ResultDataMissingException : OAException
    {
        public string Detail { get; }

        public ResultDataMissingException(string message, string detail, Exception innerException) : base(message, 100, innerException)
        {
            Detail = detail;
        }
    }
}
