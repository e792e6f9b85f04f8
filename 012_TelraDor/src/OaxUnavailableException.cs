using System;

namespace TelraDor {
   // A "not right now" of an MCP tool call, with a message meant to be shown as it is.
   public sealed class OaxUnavailableException : Exception {
      /// <summary>
      /// hint may be left out, and Hint is then null.
      /// </summary>
      public OaxUnavailableException( string message, string hint = null ) : base( message ) {
         Hint = hint;
      }

      // An optional extra line for the same error text, or null.
      public string Hint { get; }
   }
}
