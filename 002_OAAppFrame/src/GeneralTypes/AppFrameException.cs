using System;

namespace OAAppFrame.GeneralTypes
{
    /// <summary>
    /// An error of the application frame whose message is shown to the user; the detail tells
    /// where to look.
    /// </summary>
    public class AppFrameException : Exception
    {
        public string Detail { get; } = "";

        public AppFrameException(string message) : base(message)
        {
        }

        public AppFrameException(string message, string detail, Exception inner) : base(message, inner)
        {
            Detail = detail ?? "";
        }
    }
}
