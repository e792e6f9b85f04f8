using System;

namespace ApplicationLogic.Exceptions
{
    /// <summary>
    /// The application's own error: a message for the user and a priority (how grave it is,
    /// e.g. 0, 10, 100, 1000 as the callers pass it).
    /// </summary>
    public class OAException : Exception
    {
        public int Priority { get; }

        public OAException(string message) : this(message, 0, null)
        {
        }

        public OAException(string message, int priority) : this(message, priority, null)
        {
        }

        public OAException(string message, int priority, Exception innerException) : base(message, innerException)
        {
            Priority = priority;
        }
    }
}
