/*
 * Container for the wrapper's exception types; UnsupportedTypeException only passes its message to
 * System.Exception.
 */
using DB_Columns = Database.Columns;
using System;

namespace ApplicationLogic.DatabaseWrapper.DBExceptions
{
    public class Exceptions
    {
        public class UnsupportedTypeException : System.Exception
        {
            public UnsupportedTypeException(string message) : base(message)
            {}
        }
    }
} // ApplicationLogic.DatabaseWrapper.DBExceptions
