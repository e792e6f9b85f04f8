using System;
using System.Xml.Serialization;

namespace ApplicationLogic.DataObjects
{
    /// <summary>
    /// An error an app run ended with.
    /// </summary>
    [Serializable]
    public class ExceptionDataObject : BaseDataObject
    {
        [XmlIgnore]
        public Exception Exception { get; set; }

        public ExceptionDataObject()
        {
        }

        public ExceptionDataObject(Exception exception)
        {
            Exception = exception;
            Value = exception?.Message;
            DisplayValue = exception?.Message;
        }
    }
}
