using System;
using System.Text;

namespace ApplicationLogic.Helper
{
    /// <summary>
    /// Makes a message printable on a console: line breaks become the platform's, other control
    /// characters go.
    /// </summary>
    public static class ConsolePrintHelper
    {
        /// <summary>
        /// With throwError a failure while preparing the text is thrown; without it the message is
        /// returned as given.
        /// </summary>
        public static string GetConsoleReadyMessageLine(string message, bool throwError)
        {
            if (string.IsNullOrEmpty(message))
            {
                return string.Empty;
            }
            try
            {
                string normalized = message.Replace("\r\n", "\n").Replace('\r', '\n');
                StringBuilder sb = new StringBuilder(normalized.Length);
                foreach (char c in normalized)
                {
                    if (c == '\n')
                    {
                        sb.Append(Environment.NewLine);
                    }
                    else if (c == '\t' || !char.IsControl(c))
                    {
                        sb.Append(c);
                    }
                }
                return sb.ToString();
            }
            catch
            {
                if (throwError)
                {
                    throw;
                }
                return message;
            }
        }
    }
}
