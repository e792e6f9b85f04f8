/*
 * Defines the export kind of app, which the full constructor gives one ExportScript named Main in
 * the chosen language. Executing, drilldown calls and test compiles each build a new
 * ExportDataProvider from the node handler, the app's project and the task, and hand it to the
 * inherited helpers.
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
    public class ExportApp : BaseApp
    {
        protected ExportApp() : base() { }

        public ExportApp(string name, byte[] bytesLarge, byte[] bytesSmall, string description, SourceCodeLanguage language, Categories category, TemplateVendorInfo licenseInfo, Project project)
            : base(name, bytesLarge, bytesSmall, description, language, category, licenseInfo, project)
        {
            this.Scripts = new List<BaseScript> { new ExportScript("Main", language) };
        }

        /// <summary>
        /// Executes the script, writes all console output to the log
        /// </summary>
        public override void Execute(AppNodeHandler nodeHandler, BaseCancelableTask task)
        {
            DateTime dtStart = DateTime.Now;

            var dataFactory = new ExportDataProvider(nodeHandler, this.Project, task);
            Execute("Script", "Run", dataFactory);

            DateTime dtFinish = DateTime.Now;
            // Elapsed wall-clock time is turned from milliseconds into seconds, for example 800 ms
            // into 0.8. If the script call throws, this line is not reached.
            Runtime = dtFinish.Subtract(dtStart).TotalMilliseconds / 1000.0;
        }

        public override FunctionCallResult CallDrilldownFunction(string functionName, List<object> functionParams, AppNodeHandler nodeHandler, BaseCancelableTask task, string tablePrefix)
        {
            ExportDataProvider dp = new ExportDataProvider(nodeHandler, this.Project, task);
            return CallDrilldownFunction(dp, functionName, functionParams, tablePrefix);
        }

        public override void Test(AppNodeHandler nodeHandler, BaseCancelableTask task)
        {
            // The compile check covers only the Run entry point.
            TestCompileAssembly("Script", "Run", new ExportDataProvider(nodeHandler, Project, task));
        }
    }
}
