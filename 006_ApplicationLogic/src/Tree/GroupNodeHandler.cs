/*
 * A group node in the project tree that holds child nodes and does no work of its own. Running a
 * group goes through the branch task, and size totals are summed from its executable children.
 * Clearing fans out from the group to those children. Layout lookup walks upward through parent
 * groups to the nearest app node, while layout inheritance is pushed downward through child app
 * and group nodes. Both walks rely on ParentHandler and Project, which RebuildNodesAfterLoad
 * restores after loading.
 */
using System.Collections.Generic;

using static ApplicationLogic.Application;
using ApplicationLogic.DataTypes.DataObjects.Layouts;
using ApplicationLogic.Tasks;


namespace ApplicationLogic.Tree
{
    [System.Serializable]
    public sealed class GroupNodeHandler : ExecutableNodeHandler
    {
        #region Public properties

        /// <summary>
        /// Reported as a total over the branch; the group itself adds nothing to CalcTotalFileSize.
        /// </summary>
        public override string SizeOnHardDrive => this.GetTotalFileSize();

        public override string Runtime => this.GetTotalRuntime();

        protected override string SizeExplanation => Application.LanguageHandler.AllText.ToolTips.T_TreeSizeGroupSumTooltip;

        protected override string RuntimeExplanation => Application.LanguageHandler.AllText.ToolTips.T_TreeSizeGroupSumTooltip;
        #endregion Public properties

        #region Display properties

        public override string DisplayName { get; set; }

        public override string DisplayValue => this.DisplayName;

        public string ImageKey => "folder";

        public override int ImageHeightWidth => 16;

        public override int LargeImageHeightWidth => 32;

        /// <summary>
        /// Both image byte arrays are empty, so a group carries no image data of its own.
        /// </summary>
        public override byte[] DisplayImageBytes => [];

        public override byte[] LargeDisplayImageBytes => [];
        #endregion Display properties

        /// <summary>
        /// A group wraps no underlying item, so Item is always the default null.
        /// </summary>
        public override object Item => default;

        #region Constructors

        // Empty constructor for the XML deserializer
        internal GroupNodeHandler() { }

        /// <summary>
        /// Sets the project and a localized default label; ParentHandler is not set here.
        /// </summary>
        public GroupNodeHandler(Project project)
        {
            this.Project = project;

            this.DisplayName = Application.LanguageHandler.AllText.Labels.T_Group;
        }
        #endregion Constructors

        #region Public methods

        public override ExecuteAppTask GetExecuteTask() => this.GetBranchExecuteTask();

        /// <summary>
        /// Deserialization leaves project and parent links empty, and this restores them top-down.
        /// Each child's ParentHandler is set to this group before the child rebuilds, so the
        /// child's own rebuild can already walk upward. The two flags are passed through unchanged.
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
        /// Recurses upward: a parent app node answers the query itself, a parent group forwards it
        /// again, and any other parent or no parent yields null. Example: with app &gt; group &gt;
        /// group &gt; this, there are two group hops before the app answers.
        /// </summary>
        public TableLayoutInheritanceWrapper GetCompatibleTableLayout(List<ApplicationLogic.DatabaseWrapper.Columns.BaseColumn> columns, string lookforTabRefName = null)
        {
            // Ask our ancestry if an AppNode along the way has a compatible layout
            if (this.ParentHandler is AppNodeHandler appParent)
            {
                return appParent.GetCompatibleTableLayout(columns, lookforTabRefName);
            }
            if (this.ParentHandler is GroupNodeHandler grpParent)
            {
                return grpParent.GetCompatibleTableLayout(columns, lookforTabRefName);
            }
            return null;
        }

        // Abwärtsvererbung von TableLayouts von GroupNodeHandlern (Gruppen) aus
        // Es darf vom Nutzer pro AppNode (Database) Tabellen-Referenz festgelegt werden,
        // ob das Layout von einer übergeordneten Gruppe bezogen werden soll.
        private bool DropLayoutDownwardsRequired()
        {
            foreach (BaseNodeHandler node in this.Children)
            {
                if (node is AppNodeHandler app)
                {
                    foreach (var res in app.App.Results)
                    {
                        if (res is ApplicationLogic.DataObjects.Results.TableReferenceResult tabRef)
                        {
                            if (tabRef.Layout != null && tabRef.Layout.PullParentTableLayout)
                            {
                                return true;
                            }
                        }
                    }
                }
                else if (node is GroupNodeHandler)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Stops early when no child needs inherited layout. Otherwise each child app reapplies its
        /// inheritance as an update from above and forwards downward if it has children. Child
        /// groups recurse only when they are non-empty.
        /// </summary>
        public void ProcessLayoutInheritanceChainDownwards()
        {
            if (!this.DropLayoutDownwardsRequired())
            {
                return;
            }

            foreach (BaseNodeHandler node in this.Children)
            {
                if (node is AppNodeHandler app)
                {
                    // Runs before the app's own downward pass, so that pass starts after the app's
                    // layout has been reprocessed.
                    app.ProcessLayoutInheritance(isUpdateChainFromAbove: true);

                    if (app.Children.Count > 0)
                    {
                        app.ProcessLayoutInheritanceChainDownwards();
                    }
                }
                else if (node is GroupNodeHandler grp)
                {
                    if (grp.Children.Count > 0)
                    {
                        grp.ProcessLayoutInheritanceChainDownwards();
                    }
                }
            }
        }

        #endregion Public methods

        #region Internal methods

        /// <summary>
        /// A group performs no work of its own here; its children are run through the branch task
        /// built by GetExecuteTask.
        /// </summary>
        internal override void Execute(ExecuteAppTask task)
        {
        }

        /// <summary>
        /// Sums only ExecutableNodeHandler children, which recurses through nested groups. Other
        /// child kinds add nothing, and an empty group returns 0. Example: children reporting 100
        /// and 250 give 350.
        /// </summary>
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
            // Announces Runtime as changed for this group first, then cascades the clear to every
            // executable child.
            this.UpdateProperty(nameof(GroupNodeHandler.Runtime));

            // Child data:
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
            // Same order as ClearResults: announce the group's Runtime, then clear each executable
            // child's properties.
            this.UpdateProperty(nameof(GroupNodeHandler.Runtime));

            // Child data:
            foreach (BaseNodeHandler node in this.Children)
            {
                if (node is ExecutableNodeHandler exec)
                {
                    exec.ClearProperties();
                }
            }
        }

        #endregion Internal methods
    }
}
