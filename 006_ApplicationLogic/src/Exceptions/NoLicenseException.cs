/*
 * An OAException subtype that only forwards message, priority and inner exception, so callers can
 * catch this case on its own.
 */
using System;

namespace ApplicationLogic.Exceptions
{
    /// <summary>No programme licence was found.</summary>
    public class NoLicenseException : OAException
    {
        public NoLicenseException(string message, int priority, Exception innerException) : base(message, priority, innerException)
        {
        }
    }
}
