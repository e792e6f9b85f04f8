using System;

namespace TelraDor {
   // A bad argument of an MCP tool call, with a message meant to be shown as it is.
   public sealed class OaxArgumentException : Exception {
      /// <summary>
      /// The message reaches the client unchanged, so word it for them.
      /// </summary>
      public OaxArgumentException( string message ) : base( message ) {
      }
   }
}
