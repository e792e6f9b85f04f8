/*
 * Gives export apps their own data provider type, with all behaviour inherited from the base
 * class.
 */
using ApplicationLogic.Exceptions;
using ApplicationLogic.Tasks;
using ApplicationLogic.Tree;
using System;

namespace ApplicationLogic.Apps.DataProviders
{
    [Serializable]
    public class ExportDataProvider : BaseDataProvider
    {
        public ExportDataProvider(AppNodeHandler nodeHandler, Project project, BaseCancelableTask task) : base(nodeHandler, project, task) { }
    }
}
