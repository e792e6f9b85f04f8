using System;

namespace TelraDor {
   // A step's work stopped by run-through mode before it began, with a message meant to
   // be shown as it is.
   public sealed class OaxRunThroughStoppedException : Exception {
      /// <summary>
      /// Unlike the unavailable error, a hint must always be passed here.
      /// </summary>
      public OaxRunThroughStoppedException( string message, string hint )
         : base( message ) {
         Hint = hint;
      }

      // The extra line for the same error text.
      public string Hint { get; }
   }
}
