/*
 * Defines the calculation kind of app, which gets one script named Main in the chosen language at
 * construction. Run, drilldown calls and test compiles all go through inherited helpers, each time
 * with a fresh CalculationDataProvider built from the node handler, the app's project and the
 * task.
 */
using ApplicationLogic.Apps.DataProviders;
using ApplicationLogic.Exceptions;
using ApplicationLogic.Licensing;
using ApplicationLogic.Results;
using ApplicationLogic.Scripting.ScriptTemplates;
using ApplicationLogic.Tasks;
using ApplicationLogic.Tree;
using ApplicationLogic.Assignments;
using System;

namespace ApplicationLogic.Apps
{
    [Serializable]
    public class CalculationApp : BaseApp
    {
        protected CalculationApp() : base() { }

        public CalculationApp(string name, byte[] bytesLarge, byte[] bytesSmall, string description, SourceCodeLanguage language, Categories category, TemplateVendorInfo licenseInfo, Project project)
            : base(name, bytesLarge, bytesSmall, description, language, category, licenseInfo, project)
        {
            this.Scripts = new List<BaseScript> { new CalculationScript("Main", language) };
        }

        /// <summary>
        /// Executes the script, writes all console output to the log
        /// </summary>
        public override void Execute(AppNodeHandler nodeHandler, BaseCancelableTask task)
        {
            DateTime dtStart = DateTime.Now;

            var dataFactory = new CalculationDataProvider(nodeHandler, this.Project, task);
            Execute("Script", "Run", dataFactory);

            DateTime dtFinish = DateTime.Now;
            // Runtime is kept in seconds, so a run of 2,500 ms becomes 2.5. It is only set once
            // the script call returns; if that call throws, the previous value stays.
            Runtime = dtFinish.Subtract(dtStart).TotalMilliseconds / 1000.0;
        }

        public override FunctionCallResult CallDrilldownFunction(string functionName, List<object> functionParams, AppNodeHandler nodeHandler, BaseCancelableTask task, string tablePrefix)
        {
            CalculationDataProvider dp = new CalculationDataProvider(nodeHandler, this.Project, task);
            return CallDrilldownFunction(dp, functionName, functionParams, tablePrefix);
        }

        public override void Test(AppNodeHandler nodeHandler, BaseCancelableTask task)
        {
            // Only the Run entry point is compile-tested here.
            TestCompileAssembly("Script", "Run", new CalculationDataProvider(nodeHandler, Project, task));
        }
    }
}
