using ApplicationLogic.Tree;
using System;
using System.Threading;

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

        protected override void DoAction(CancellationToken token)
        {
            throw new NotImplementedException();
        }
    }
}
