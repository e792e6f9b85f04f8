/*
 * Gives import apps their own data provider type, with all behaviour inherited from the base
 * class.
 */
using ApplicationLogic.Tasks;
using ApplicationLogic.Tree;
using System;

namespace ApplicationLogic.Apps.DataProviders
{
    [Serializable]
    public class ImportDataProvider : BaseDataProvider
    {
        public ImportDataProvider(AppNodeHandler nodeHandler, Project project, BaseCancelableTask task) : base(nodeHandler, project, task) { }
    }
}
