using ApplicationLogic.Tree;
using System;
using System.Collections.Generic;
using System.Threading;
using static ApplicationLogic.Tasks.TaskEventArgs;

namespace ApplicationLogic.Tasks
{
    /// <summary>
    /// Test-compiles the scripts of the app nodes of a branch.
    /// </summary>
    public class TestBranchTask : ExecuteAppTask
    {
        private readonly Tuple<string, int> _iconRoot;
        private readonly Tuple<string, int> _iconGroup;

        public TestBranchTask(ExecutableNodeHandler nodeHandler, Tuple<string, int> iconRoot, Tuple<string, int> iconGroup) : base(nodeHandler)
        {
            _iconRoot = iconRoot;
            _iconGroup = iconGroup;
        }

        /// <summary>
        /// The app nodes whose test failed, in tree order, each with its error.
        /// </summary>
        public List<(AppNodeHandler Node, Exception Error)> TestErrors { get; } = new List<(AppNodeHandler Node, Exception Error)>();

        /// <summary>
        /// Tests the app nodes of the branch in tree order; a failing node is recorded and the
        /// test goes on with the next one. Cancellation is checked after each node.
        /// </summary>
        protected override void DoAction(CancellationToken token)
        {
            List<AppNodeHandler> appNodes = new List<AppNodeHandler>();
            SearchBranchTask.CollectAppNodes(NodeHandler, appNodes);
            DateTime start = DateTime.Now;
            int doneCount = 0;
            foreach (AppNodeHandler appNode in appNodes)
            {
                RaiseUpdateEvent(new TaskUpdateEventArgs(this, string.Format(Application.LanguageHandler.AllText.Messages.Informations.T1_Testing, appNode.DisplayName), true));
                try
                {
                    appNode.Test(this);
                }
                catch (Exception e)
                {
                    TestErrors.Add((appNode, e));
                }
                RaiseProgressEvent(doneCount, doneCount, appNodes.Count, start);
                if (token.IsCancellationRequested)
                {
                    RaiseCanceledEvent(new TaskCanceledEventArgs(this));
                    return;
                }
                doneCount++;
            }
            RaiseFinishedEvent(new TaskFinishedEventArgs(this));
        }
    }
}
