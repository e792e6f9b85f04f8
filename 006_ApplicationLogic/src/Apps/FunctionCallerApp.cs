/*
 * Defines the function caller kind of app, which the full constructor gives one
 * FunctionCallerScript named Main. Each public entry point creates its own
 * FunctionCallerDataProvider from the node handler, the app's project and the task, so no provider
 * state carries over between a run, a drilldown call and a test compile.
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
    /// <summary>
    /// Apps of this type can only be called inside of a FunctionCallerScript
    /// </summary>
    [Serializable]
    public class FunctionCallerApp : BaseApp
    {
        /// <summary>
        /// Adds no script of its own; only the full constructor sets Scripts.
        /// </summary>
        protected FunctionCallerApp() : base() { }

        public FunctionCallerApp(string name, byte[] bytesLarge, byte[] bytesSmall, string description, SourceCodeLanguage language, Categories category, TemplateVendorInfo licenseInfo, Project project)
            : base(name, bytesLarge, bytesSmall, description, language, category, licenseInfo, project)
        {
            this.Scripts = new List<BaseScript> { new FunctionCallerScript("Main", language) };
        }

        /// <summary>
        /// Executes the script, writes all console output to the log
        /// </summary>
        public override void Execute(AppNodeHandler nodeHandler, BaseCancelableTask task)
        {
            DateTime dtStart = DateTime.Now;

            FunctionCallerDataProvider dataFactory = new FunctionCallerDataProvider(nodeHandler, this.Project, task);
            Execute("Script", "Run", dataFactory);

            DateTime dtFinish = DateTime.Now;
            // Runtime is stored in seconds, for example 1,200 ms gives 1.2. It is only updated
            // when the script call returns normally.
            Runtime = dtFinish.Subtract(dtStart).TotalMilliseconds / 1000.0;
        }

        public override FunctionCallResult CallDrilldownFunction(string functionName, List<object> functionParams, AppNodeHandler nodeHandler, BaseCancelableTask task, string tablePrefix)
        {
            FunctionCallerDataProvider dp = new FunctionCallerDataProvider(nodeHandler, this.Project, task);
            return CallDrilldownFunction(dp, functionName, functionParams, tablePrefix);
        }

        public override void Test(AppNodeHandler nodeHandler, BaseCancelableTask task)
        {
            // Only the Run entry point is compile-checked.
            TestCompileAssembly("Script", "Run", new FunctionCallerDataProvider(nodeHandler, Project, task));
        }
    }
}
