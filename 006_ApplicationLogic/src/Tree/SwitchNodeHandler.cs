using ApplicationLogic.Apps;
using System;

namespace ApplicationLogic.Tree
{
    /// <summary>
    /// The node of a switch app (AppNodeHandler.Create makes it for a SwitchApp). It runs as any
    /// app node; ExecuteBranchTask asks it (IsSwitch, EvaluateSwitch) whether the branch below
    /// runs.
    /// </summary>
    [Serializable]
    public class SwitchNodeHandler : AppNodeHandler
    {
        // Empty constructor for the XML deserializer
        protected SwitchNodeHandler() { }

        public SwitchNodeHandler(BaseApp app, Project project) : base(app, project)
        {
        }
    }
}
