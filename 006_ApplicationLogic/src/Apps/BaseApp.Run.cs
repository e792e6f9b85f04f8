using ApplicationLogic.Apps.DataProviders;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.Exceptions;
using ApplicationLogic.Licensing;
using ApplicationLogic.Results;
using ApplicationLogic.Scripting.Compiling;
using ApplicationLogic.Tasks;
using ApplicationLogic.Tree;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace ApplicationLogic.Apps
{
    /// <summary>
    /// Running an app: the checks before its script runs, compiling the scripts once and calling
    /// the entry points of their class Script.
    /// </summary>
    public abstract partial class BaseApp
    {
        private Assembly _compiledScripts;
        private string _compiledSources;
        private readonly object _compileLock = new object();

        #region Run and execute
        public abstract void Execute(AppNodeHandler nodeHandler, BaseCancelableTask task);

        public abstract FunctionCallResult CallDrilldownFunction(string functionName, List<object> functionParams, AppNodeHandler nodeHandler, BaseCancelableTask task, string tablePrefix);

        public abstract void Test(AppNodeHandler nodeHandler, BaseCancelableTask task);

        /// <summary>
        /// The production entry of a run (from AppNodeHandler.Execute). A frozen app keeps its
        /// results and runs nothing. The application's template licences must grant the right to
        /// execute, else the app is refused with the warning T1_ExecuteNotLicensed and no script
        /// runs; an app not marked compatible with this OS fails. A script error fails the app
        /// with an error result. After a run without error the status stays ExecutionPending,
        /// which the branch task turns into Executed (or Aborted when canceled).
        /// </summary>
        public void Run(AppNodeHandler nodeHandler, BaseCancelableTask task)
        {
            if (IsFrozen)
            {
                return;
            }

            ExecutionStatus = Status.ExecutionPending;

            if (!HasExecuteRights())
            {
                string warning = string.Format(Application.LanguageHandler.AllText.Messages.Warnings.T1_ExecuteNotLicensed, GetLocalizedAppDisplayName(false));
                AppLogger.Warn(warning);
                ExecutionStatus = Status.Failed;
                CreateResult(Application.LanguageHandler.AllText.Labels.T_Warning, new TextDataObject(warning), null);
                return;
            }

            try
            {
                CheckOSCompatibility();
                Execute(nodeHandler, task);
                PostExecute(false);
            }
            catch (Exception ex)
            {
                // A canceled run is left pending, so the branch task marks it Aborted.
                if (task != null && task.IsCancellationRequested)
                {
                    AppLogger.Info(ex, "The run of app '{0}' ended on a cancel.", Name);
                    return;
                }
                Exception reason = ex is TargetInvocationException { InnerException: not null } ? ex.InnerException : ex;
                // A script failing on a file lost upstream is reported with the steps that lost it.
                reason = MissingResultData.TryDiagnose(nodeHandler, reason) ?? reason;
                AppLogger.Error(reason, "The run of app '{0}' ({1}) failed.", Name, GlobalID);
                ExecutionStatus = Status.Failed;
                CreateResult(Application.LanguageHandler.AllText.Labels.T_Error, new ExceptionDataObject(reason), null);
            }
        }

        /// <summary>Compiles the scripts and checks their entry points without running them.</summary>
        public void RunTest(AppNodeHandler nodeHandler, BaseCancelableTask task)
        {
            Test(nodeHandler, task);
        }

        /// <summary>
        /// Calls typeName.methodName (the scripts' class Script) with the data provider, the
        /// scripts compiled once for the app (again only when their source changed).
        /// </summary>
        protected object Execute(string typeName, string methodName, BaseDataProvider dataProvider)
        {
            return ScriptCompiler.Invoke(GetCompiledScripts(), typeName, methodName, dataProvider);
        }

        /// <summary>
        /// Compiles the scripts afresh and checks that typeName has the entry point methodName
        /// taking the data provider; nothing is run. Compile errors throw an OAException naming
        /// the script and line.
        /// </summary>
        protected void TestCompileAssembly(string typeName, string methodName, BaseDataProvider dataProvider)
        {
            Assembly assembly = ScriptCompiler.Compile(Name, Scripts);
            try
            {
                Type type = assembly.GetType(typeName) ?? assembly.GetTypes().FirstOrDefault(t => t.Name == typeName);
                if (type == null)
                {
                    throw new OAException($"The scripts of app '{Name}' have no type '{typeName}'.");
                }
                MethodInfo method = type.GetMethod(methodName, BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance | BindingFlags.IgnoreCase);
                ParameterInfo[] parameters = method?.GetParameters();
                if (method == null || parameters.Length != 1 || (dataProvider != null && !parameters[0].ParameterType.IsInstanceOfType(dataProvider)))
                {
                    throw new OAException($"The type '{typeName}' of the scripts of app '{Name}' has no method '{methodName}' taking its {dataProvider?.GetType().Name}.");
                }
            }
            finally
            {
                ScriptCompiler.Unload(assembly);
            }
        }

        /// <summary>
        /// Calls the drill-down function Script.functionName(dataProvider, functionParams,
        /// tablePrefix). The results the function creates are handed back in the
        /// FunctionCallResult and do not stay with the app.
        /// </summary>
        protected FunctionCallResult CallDrilldownFunction(BaseDataProvider dataProvider, string functionName, List<object> functionParams, string tablePrefix)
        {
            Results ??= new List<BaseResult>();
            List<BaseResult> before = new List<BaseResult>(Results);
            List<BaseResult> created;
            object returnValue;
            try
            {
                returnValue = ScriptCompiler.Invoke(GetCompiledScripts(), "Script", functionName, dataProvider, functionParams ?? new List<object>(), tablePrefix);
            }
            finally
            {
                // Results the function made (or replaced) move to the call's result; the app's own come back.
                created = Results.Where(result => !before.Contains(result)).ToList();
                Results.Clear();
                Results.AddRange(before);
            }
            var callResult = new FunctionCallResult(functionName, returnValue);
            callResult.Results.AddRange(created);
            return callResult;
        }

        /// <summary>
        /// After a run (or, with restored, after a result was restored from its backup): the
        /// app's data is there again, its size on disk is measured.
        /// </summary>
        public void PostExecute(bool restored)
        {
            DataMissing = false;
            MeasureSizeOnDisk();
        }

        private Assembly GetCompiledScripts()
        {
            lock (_compileLock)
            {
                string sources = string.Join("\u0000", (Scripts ?? new List<Scripting.ScriptTemplates.BaseScript>()).Select(script => script?.Language + "\u0001" + script?.SourceCode));
                if (_compiledScripts == null || !string.Equals(_compiledSources, sources, StringComparison.Ordinal))
                {
                    Assembly previous = _compiledScripts;
                    _compiledScripts = ScriptCompiler.Compile(Name, Scripts);
                    _compiledSources = sources;
                    ScriptCompiler.Unload(previous);
                }
                return _compiledScripts;
            }
        }

        /// <summary>
        /// The template licences of the application must grant the right to run the app; without
        /// an application, its licences or a usable licence id the app may not run.
        /// </summary>
        private bool HasExecuteRights()
        {
            TemplateLicenseHandler licenses = Project?.Application?.TemplateLicenses;
            if (licenses == null)
            {
                return false;
            }
            try
            {
                return licenses.HasExecuteRights(this);
            }
            catch (Exception ex)
            {
                AppLogger.Warn(ex, "The execute rights of app '{0}' ({1}) could not be checked.", Name, GlobalID);
                return false;
            }
        }

        /// <summary>Throws when the app is not marked compatible with the OS it runs on.</summary>
        private void CheckOSCompatibility()
        {
            OSPlatform platform = Helper.EnvironmentHelper.GetOSPlatform();
            if (OS_Compatibilty != null && !OS_Compatibilty.IsCompatible(platform))
            {
                var errors = Application.LanguageHandler.AllText.Messages.Errors;
                throw new OAException(string.Format(errors.T1_NotOSPlatformCompatibleException, platform), 100,
                    new PlatformNotSupportedException(string.Format(errors.T2_NotOSPlatformCompatibleExceptionInner, platform, OS_Compatibilty.DisplayString)));
            }
        }
        #endregion
    }
}
