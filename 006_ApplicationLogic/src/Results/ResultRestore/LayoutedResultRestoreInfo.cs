using System;

namespace ApplicationLogic.Results.ResultRestore
{
    /// <summary>
    /// A restore info of a result that has a layout: the layout is found again by its global id.
    /// </summary>
    [Serializable()]
    public abstract class LayoutedResultRestoreInfo : BaseResultRestoreInfo
    {
        public Guid LayoutGlobalID
        {
            get; set;
        }

        protected LayoutedResultRestoreInfo()
        {
        }

        protected LayoutedResultRestoreInfo(string nodeId, string resultName)
            : base(nodeId, resultName)
        {
        }
    }
}
