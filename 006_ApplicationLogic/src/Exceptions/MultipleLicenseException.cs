using System;

namespace ApplicationLogic.Exceptions
{
    /// <summary>More than one programme licence was found.</summary>
    public class MultipleLicenseException : OAException
    {
        public MultipleLicenseException(string message, int priority, Exception innerException) : base(message, priority, innerException)
        {
        }
    }
}
