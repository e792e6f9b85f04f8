/*
 * Gives calculation and switch apps a data provider type that adds nothing to the base class.
 */
using ApplicationLogic.Exceptions;
using ApplicationLogic.Tasks;
using ApplicationLogic.Tree;
using System;

namespace ApplicationLogic.Apps.DataProviders
{
    [Serializable]
    public class CalculationDataProvider : BaseDataProvider
    {
        public CalculationDataProvider(AppNodeHandler nodeHandler, Project project, BaseCancelableTask task) : base(nodeHandler, project, task) { }
    }
}
