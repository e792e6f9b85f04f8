using ApplicationLogic.Tasks;

namespace ApplicationLogic.Tree
{
    /// <summary>
    /// The root of a project's tree: it does no work of its own, its size and runtime are totals
    /// of its children (as a group's), and running it runs the whole tree.
    /// </summary>
    [System.Serializable]
    public sealed class RootNodeHandler : ExecutableNodeHandler
    {
        public override string SizeOnHardDrive => this.GetTotalFileSize();

        public override string Runtime => this.GetTotalRuntime();

        protected override string SizeExplanation => Application.LanguageHandler.AllText.ToolTips.T_TreeSizeGroupSumTooltip;

        protected override string RuntimeExplanation => Application.LanguageHandler.AllText.ToolTips.T_TreeSizeGroupSumTooltip;

        public override string DisplayName { get; set; }

        public override string DisplayValue => this.DisplayName;

        public string ImageKey => "folder";

        public override byte[] DisplayImageBytes => [];

        public override byte[] LargeDisplayImageBytes => [];

        /// <summary>
        /// The root wraps no item, so this is always null.
        /// </summary>
        public override object Item => default;

        // Empty constructor for the XML deserializer
        public RootNodeHandler() { }

        public RootNodeHandler(Project project) : base(project)
        {
            this.DisplayName = Application.LanguageHandler?.AllText?.Labels?.T_Project;
        }

        public override ExecuteAppTask GetExecuteTask() => this.GetBranchExecuteTask();

        /// <summary>
        /// Attaches every child to this root and to the project, then lets it rebuild its subtree.
        /// </summary>
        public override void RebuildNodesAfterLoad(Project project, bool registerApp = true, bool assignNewLocalIDs = false)
        {
            this.Project = project;

            foreach (BaseNodeHandler node in this.Children)
            {
                node.ParentHandler = this;
                node.RebuildNodesAfterLoad(project, registerApp, assignNewLocalIDs);
            }
        }

        /// <summary>
        /// Empty: the root has nothing to run itself; GetExecuteTask returns the task for the tree.
        /// </summary>
        internal override void Execute(ExecuteAppTask task)
        {
        }

        internal override long CalcTotalFileSize()
        {
            long size = 0;

            foreach (BaseNodeHandler child in this.Children)
            {
                if (child is ExecutableNodeHandler execNode)
                {
                    size += execNode.CalcTotalFileSize();
                }
            }

            return size;
        }

        public override void ClearResults()
        {
            this.UpdateProperty(nameof(RootNodeHandler.Runtime));

            foreach (BaseNodeHandler node in this.Children)
            {
                if (node is ExecutableNodeHandler exec)
                {
                    exec.ClearResults();
                }
            }
        }

        public override void ClearProperties()
        {
            this.UpdateProperty(nameof(RootNodeHandler.Runtime));

            foreach (BaseNodeHandler node in this.Children)
            {
                if (node is ExecutableNodeHandler exec)
                {
                    exec.ClearProperties();
                }
            }
        }
    }
}
