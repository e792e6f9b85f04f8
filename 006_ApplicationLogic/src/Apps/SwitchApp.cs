/*
 * Defines the switch kind of app, whose script has a Run entry point and an Evaluate entry point
 * that yields a bool. This class has no data provider of its own and uses CalculationDataProvider
 * everywhere. Execute runs Run and then Evaluate in that order, each with a new provider, while
 * the Evaluate method runs only the Evaluate entry point and returns its answer.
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
    public class SwitchApp : BaseApp
    {
        protected SwitchApp() : base() { }

        public SwitchApp(string name, byte[] bytesLarge, byte[] bytesSmall, string description, SourceCodeLanguage language, Categories category, TemplateVendorInfo licenseInfo, Project project)
            : base(name, bytesLarge, bytesSmall, description, language, category, licenseInfo, project)
        {
            this.Scripts = new List<BaseScript> { new SwitchScript("Main", language) };
        }

        /// <summary>
        /// Executes the script, writes all console output to the log
        /// </summary>
        public override void Execute(AppNodeHandler nodeHandler, BaseCancelableTask task)
        {
            DateTime dtStart = DateTime.Now;

            Execute("Script", "Run", new CalculationDataProvider(nodeHandler, this.Project, task));
            // The Evaluate result is thrown away here; callers that need it use the Evaluate
            // method.
            Execute("Script", "Evaluate", new CalculationDataProvider(nodeHandler, this.Project, task));

            DateTime dtFinish = DateTime.Now;
            // The measured time covers both script calls, converted from milliseconds to seconds.
            Runtime = dtFinish.Subtract(dtStart).TotalMilliseconds / 1000.0;
        }

        /// <summary>
        /// Executes the script
        /// </summary>
        public bool Evaluate(AppNodeHandler nodeHandler, BaseCancelableTask task, bool repeatsExecute = false)
        {
            // When repeatsExecute is true, SuppressConsole makes PrintToConsole return early, so
            // script console output is not printed a second time.
            CalculationDataProvider dataFactory = new CalculationDataProvider(nodeHandler, this.Project, task)
            {
                SuppressConsole = repeatsExecute
            };
            // Unboxing to bool throws if the script returns null or a value of another type.
            return (bool)Execute("Script", "Evaluate", dataFactory);
        }

        public override FunctionCallResult CallDrilldownFunction(string functionName, List<object> functionParams, AppNodeHandler nodeHandler, BaseCancelableTask task, string tablePrefix)
        {
            CalculationDataProvider dp = new CalculationDataProvider(nodeHandler, this.Project, task);
            return CallDrilldownFunction(dp, functionName, functionParams, tablePrefix);
        }

        public override void Test(AppNodeHandler nodeHandler, BaseCancelableTask task)
        {
            TestCompileAssembly("Script", "Run", new CalculationDataProvider(nodeHandler, Project, task));
            // Both entry points are compile-checked, each with a fresh provider.
            TestCompileAssembly("Script", "Evaluate", new CalculationDataProvider(nodeHandler, Project, task));
        }
    }
}
