using System;
using System.Xml.Serialization;

namespace ApplicationLogic.DataObjects
{
    /// <summary>
    /// An error an app run ended with: its message is the value; its type and stack trace are
    /// kept as text so they survive saving.
    /// </summary>
    [Serializable]
    public class ExceptionDataObject : BaseDataObject
    {
        [XmlIgnore]
        public Exception Exception { get; set; }

        public string ExceptionType { get; set; }

        public string StackTrace { get; set; }

        public ExceptionDataObject()
        {
        }

        public ExceptionDataObject(Exception exception) : base(exception?.Message)
        {
            Exception = exception;
            ExceptionType = exception?.GetType().FullName;
            StackTrace = exception?.StackTrace;
        }
    }
}
