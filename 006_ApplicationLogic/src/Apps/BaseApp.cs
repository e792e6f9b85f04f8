using ApplicationLogic.Apps.DataProviders;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.DatabaseWrapper.Columns;
using ApplicationLogic.Licensing;
using ApplicationLogic.ParameterSignatures;
using ApplicationLogic.Results;
using ApplicationLogic.Scripting.ScriptTemplates;
using ApplicationLogic.Tasks;
using ApplicationLogic.Tree;
using NLog;
using OAAppFrame.GeneralTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace ApplicationLogic.Apps
{
    /// <summary>
    /// Base of the five app kinds: an app holds scripts, parameter signatures, results and
    /// properties, and is run by its node through Run, which compiles the scripts and calls the
    /// script's entry point with a data provider.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(ImportApp))]
    [XmlInclude(typeof(CalculationApp))]
    [XmlInclude(typeof(ExportApp))]
    [XmlInclude(typeof(SwitchApp))]
    [XmlInclude(typeof(FunctionCallerApp))]
    public abstract partial class BaseApp
    {
        public enum Categories
        {
            Import,
            Calculation,
            Export,
            Switch,
            FunctionCall,
            Misc,
        }

        public enum Status
        {
            NotExecuted,
            ExecutionPending,
            Executed,
            Failed,
            Aborted,
        }

        public static readonly Logger AppLogger = LogManager.GetLogger("Apps");

        #region Identity and metadata
        public string Name { get; set; }
        public string Description { get; set; }
        public string GlobalID { get; set; }
        public int MajorVersion { get; set; }
        public int MinorVersion { get; set; }
        [XmlIgnore]
        public string VersionString => $"{MajorVersion}.{MinorVersion}";
        public string VersionDescription { get; set; }
        public string MinRequiredApplicationVersion { get; set; }
        public Categories Category { get; set; }
        public SourceCodeLanguage Language { get; set; }
        public List<string> Keywords { get; set; } = new List<string>();
        public string AppRuntimeCultureInfoName { get; set; }
        public BaseApp_OSBitmask OS_Compatibilty { get; set; } = new BaseApp_OSBitmask();
        public TemplateVendorInfo VendorInfo { get; set; }
        public string TemplateLicenseID { get; set; }
        public string TemplateName { get; set; }
        [XmlIgnore]
        public Version AppVersion => new Version(MajorVersion, MinorVersion);
        [XmlIgnore]
        public bool IsNotLicensedToolTip => throw new NotImplementedException();
        public string LicenseBinding { get; set; }
        public string Signature { get; set; }
        public string LocalizationLanguageIDs { get; set; }
        public byte[] EncodedSmallImage { get; set; }
        public byte[] EncodedLargeImage { get; set; }
        [XmlIgnore]
        public int ImageHeightWidth => 16;
        [XmlIgnore]
        public int LargeImageHeightWidth => 32;

        /// <summary>The app's name as shown (its own name where no localized text applies).</summary>
        [XmlIgnore]
        public string LocalizedDisplayName => Name;
        [XmlIgnore]
        public string LocalizedDescription => Description;
        #endregion

        #region State
        [XmlIgnore]
        public Project Project { get; set; }
        public List<BaseScript> Scripts { get; set; } = new List<BaseScript>();
        public List<BaseParameterSignature> ParameterSignatures { get; set; } = new List<BaseParameterSignature>();
        public List<BaseResult> Results { get; set; } = new List<BaseResult>();
        public SerializableDictionary<string, BaseDataObject> Properties { get; set; } = new SerializableDictionary<string, BaseDataObject>();
        public Status ExecutionStatus { get; set; } = Status.NotExecuted;
        /// <summary>Runtime of the last run in seconds.</summary>
        public double Runtime { get; set; }
        [XmlIgnore]
        public double? KnownRuntime => throw new NotImplementedException();
        public bool IsFrozen { get; set; }
        public bool DataMissing { get; set; }
        public long? SizeOnDiskBytes { get; set; }
        [XmlIgnore]
        public string NumData => throw new NotImplementedException();
        [XmlIgnore]
        public int ProgressSteps => throw new NotImplementedException();
        [XmlIgnore]
        public bool CheckParameterStatus => throw new NotImplementedException();
        [XmlIgnore]
        public bool HasTableResults => throw new NotImplementedException();
        [XmlIgnore]
        public bool HasChartResults => throw new NotImplementedException();
        #endregion

        #region Constructors
        protected BaseApp()
        {
        }

        protected BaseApp(string name, byte[] bytesLarge, byte[] bytesSmall, string description, SourceCodeLanguage language, Categories category, TemplateVendorInfo licenseInfo, Project project)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Run and execute
        public abstract void Execute(AppNodeHandler nodeHandler, BaseCancelableTask task);

        public abstract FunctionCallResult CallDrilldownFunction(string functionName, List<object> functionParams, AppNodeHandler nodeHandler, BaseCancelableTask task, string tablePrefix);

        public abstract void Test(AppNodeHandler nodeHandler, BaseCancelableTask task);

        public void Run(AppNodeHandler nodeHandler, BaseCancelableTask task)
        {
            throw new NotImplementedException();
        }

        public void RunTest(AppNodeHandler nodeHandler, BaseCancelableTask task)
        {
            throw new NotImplementedException();
        }

        protected object Execute(string typeName, string methodName, BaseDataProvider dataProvider)
        {
            throw new NotImplementedException();
        }

        protected void TestCompileAssembly(string typeName, string methodName, BaseDataProvider dataProvider)
        {
            throw new NotImplementedException();
        }

        protected FunctionCallResult CallDrilldownFunction(BaseDataProvider dataProvider, string functionName, List<object> functionParams, string tablePrefix)
        {
            throw new NotImplementedException();
        }

        public void PostExecute(bool restored)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Results and properties
        public BaseResult CreateResult(string name, BaseDataObject dataObject, string functionName)
        {
            throw new NotImplementedException();
        }

        public TableReferenceResult CreateTableResult(string name, TableReferenceDataObject dataObject, TableLayoutDataObject layout, string functionName, string sourceParameter)
        {
            throw new NotImplementedException();
        }

        public ChartResult CreateChartResult(string name, ChartDataObject dataObject, ChartLayoutDataObject layout, string functionName)
        {
            throw new NotImplementedException();
        }

        public void ClearResults()
        {
            throw new NotImplementedException();
        }

        public Task<List<string>> ClearResultsAndDropTables()
        {
            throw new NotImplementedException();
        }

        public void ClearProperties()
        {
            throw new NotImplementedException();
        }

        public void MeasureSizeOnDisk()
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Copy, load, freeze
        public BaseApp Clone(bool keepResults, Project project)
        {
            throw new NotImplementedException();
        }

        public void RebuildAfterLoad(Project project)
        {
            throw new NotImplementedException();
        }

        public void FreezeApp()
        {
            throw new NotImplementedException();
        }

        public void UnFreezeApp()
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Parameters, localisation, layouts
        public bool ParameterSignatureExists(string parameterName)
        {
            throw new NotImplementedException();
        }

        public BaseParameterSignature GetParameterSignature(string parameterName)
        {
            throw new NotImplementedException();
        }

        public string GetLocalizationDisplayValue(string itemID)
        {
            throw new NotImplementedException();
        }

        public string GetLocalizationMessageDisplayValue(string messageKey)
        {
            throw new NotImplementedException();
        }

        public string GetLocalizedAppDisplayName(bool withVersion)
        {
            throw new NotImplementedException();
        }

        public AppDocumentationDto GetDocumentation(string language)
        {
            throw new NotImplementedException();
        }

        public List<string> GetLocalizedAppKeywords()
        {
            throw new NotImplementedException();
        }

        public ColumnLayoutDataObject GetColumnLayout(string columnName)
        {
            throw new NotImplementedException();
        }

        public int GetColumnPosition(string columnName)
        {
            throw new NotImplementedException();
        }

        public double GetColumnWidth(string columnName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The layout this app offers to the nodes below it for a table with the given columns:
        /// the first table result whose layout is offered (InheritTableLayout), named
        /// lookforTabRefName when that is given, and whose table shares a column name with the
        /// given columns. Null when there is none.
        /// </summary>
        public TableLayoutInheritanceWrapper GetCompatibleTableLayout(List<BaseColumn> columns, string lookforTabRefName = null)
        {
            HashSet<string> columnNames = new HashSet<string>((columns ?? new List<BaseColumn>()).Select(column => column.GetName()), StringComparer.Ordinal);
            foreach (TableReferenceResult tableResult in (Results ?? new List<BaseResult>()).OfType<TableReferenceResult>())
            {
                if (tableResult.Layout == null || !tableResult.Layout.InheritTableLayout)
                {
                    continue;
                }
                if (!string.IsNullOrWhiteSpace(lookforTabRefName) && !string.Equals(tableResult.Name, lookforTabRefName.Trim(), StringComparison.Ordinal))
                {
                    continue;
                }
                if (Project?.Database == null || string.IsNullOrWhiteSpace(tableResult.TableName) || !Project.Database.TableExists(tableResult.TableName))
                {
                    continue;
                }
                List<BaseColumn> tableColumns = Project.Database.GetTable(tableResult.TableName).GetAllColumns();
                if (!tableColumns.Any(column => columnNames.Contains(column.GetName())))
                {
                    continue;
                }
                HashSet<PropertyReference> parentReferences = new HashSet<PropertyReference>(tableResult.Layout.ParentTableRefInfoList ?? new List<PropertyReference>());
                if (tableResult.PropRef != null)
                {
                    parentReferences.Add(tableResult.PropRef);
                }
                return new TableLayoutInheritanceWrapper
                {
                    TableReference = tableResult.PropRef,
                    TableLayout = tableResult.Layout,
                    ParentTableColumnsList = tableColumns,
                    ParentTableReferencesSet = parentReferences,
                };
            }
            return null;
        }
        #endregion

        #region Code, bundle, documentation, signature
        public SortedDictionary<string, SortedDictionary<int, string>> PerformCodeSearch(Project project, AppNodeHandler nodeHandler, BaseCancelableTask task, string pattern, bool isCaseSensitive)
        {
            throw new NotImplementedException();
        }

        public SortedDictionary<string, SortedDictionary<int, string>> PerformCodeSearch(Project project, AppNodeHandler nodeHandler, BaseCancelableTask task, Regex rxSearch)
        {
            throw new NotImplementedException();
        }

        public List<AppScriptSourceFile> GetScriptSourceFiles()
        {
            throw new NotImplementedException();
        }

        public string GetBundleDescription()
        {
            throw new NotImplementedException();
        }

        public string GetAppRole()
        {
            throw new NotImplementedException();
        }

        public int CheckSignature(Application application)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
