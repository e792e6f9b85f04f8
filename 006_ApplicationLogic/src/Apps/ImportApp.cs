/*
 * Defines the import kind of app, which the full constructor gives one ImportScript named Main.
 * Besides the Run entry point used by Execute, the script has a PreLoad entry point that returns a
 * PreviewTable. Execute, PreLoad, drilldown calls and each compile check build their own
 * ImportDataProvider, so no provider state is shared between these calls.
 */
using ApplicationLogic.Apps.DataProviders;
using ApplicationLogic.DatabaseWrapper.TableUtility;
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
    public class ImportApp : BaseApp
    {
        protected ImportApp() : base() { }

        public ImportApp(string name, byte[] bytesLarge, byte[] bytesSmall, string description, SourceCodeLanguage language, Categories category, TemplateVendorInfo licenseInfo, Project project)
            : base(name, bytesLarge, bytesSmall, description, language, category, licenseInfo, project)
        {
            this.Scripts = new List<BaseScript> { new ImportScript("Main", language) };
        }

        /// <summary>
        /// Executes the script, writes all console output to the log
        /// </summary>
        public override void Execute(AppNodeHandler nodeHandler, BaseCancelableTask task)
        {
            DateTime dtStart = DateTime.Now;

            var dataFactory = new ImportDataProvider(nodeHandler, this.Project, task);
            Execute("Script", "Run", dataFactory);

            DateTime dtFinish = DateTime.Now;
            // Runtime is kept in seconds, for example 3,000 ms gives 3.0. PreLoad does not touch
            // it.
            Runtime = dtFinish.Subtract(dtStart).TotalMilliseconds / 1000.0;
        }

        public override FunctionCallResult CallDrilldownFunction(string functionName, List<object> functionParams, AppNodeHandler nodeHandler, BaseCancelableTask task, string tablePrefix)
        {
            ImportDataProvider dp = new ImportDataProvider(nodeHandler, this.Project, task);
            return CallDrilldownFunction(dp, functionName, functionParams, tablePrefix);
        }

        /// <summary>
        /// Executes the script's PreLoad method, writes all console output to the log
        /// </summary>
        public PreviewTable PreLoad(AppNodeHandler nodeHandler, BaseCancelableTask task)
        {
            var dataFactory = new ImportDataProvider(nodeHandler, this.Project, task);
            // The as cast turns a result of any other type, or null, into a null table instead of
            // throwing.
            return Execute("Script", "PreLoad", dataFactory) as PreviewTable;
        }

        public override void Test(AppNodeHandler nodeHandler, BaseCancelableTask task)
        {
            // Both entry points are compile-checked, Run first and then PreLoad, each with a fresh
            // provider.
            TestCompileAssembly("Script", "Run", new ImportDataProvider(nodeHandler, Project, task));
            TestCompileAssembly("Script", "PreLoad", new ImportDataProvider(nodeHandler, Project, task));
        }
    }
}
