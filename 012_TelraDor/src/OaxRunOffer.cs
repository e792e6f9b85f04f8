
namespace TelraDor {
   // Who may run a step that was set but not executed, in a checkable form and in the
   // wording the tool texts use.
   public static class OaxRunOffer {
      // Can this client carry a step run at all - execution is served, and structure reading too.
      public static bool IsServed( IOaxMcpContext context ) =>
         context != null && context.IsServed( OaxDataClass.ProjectExecution ) &&
            context.IsServed( OaxDataClass.ProjectStructure );

      // Is execution released for the client, so it may run steps with oax_execute_node?
      public static bool IsOpen( bool served, OaxProjectAccess access ) =>
         served && access != null && ( access.Levels & OaxReleaseLevel.Execution ) == OaxReleaseLevel.Execution;

      // The condition in the words the tool texts use, so they read the same everywhere.
      public static string WhoRunsCondition => "the user's, or yours with oax_execute_node " +
         "where they released it and ask you to";

      // The text for a step that was set and not executed.
      public static string SetNotExecuted( bool open ) => open
         ? "Set and not executed. Running it is a step of its own: if the user wants it run, " +
         "you can start it with oax_execute_node once they ask you to - or they run it themselves."
         : "Set and not executed - only the user can run a step.";
   }
}
