using ApplicationLogic.Apps.DataProviders;
using ApplicationLogic.Assignments;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.DatabaseWrapper.Columns;
using ApplicationLogic.Helper;
using ApplicationLogic.Licensing;
using ApplicationLogic.ParameterSignatures;
using ApplicationLogic.Results;
using ApplicationLogic.Scripting.ScriptTemplates;
using ApplicationLogic.Tasks;
using ApplicationLogic.Tree;
using NLog;
using OAAppFrame.Attributes;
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
    /// script's entry point with a data provider. The members marked [IncludeInSignature] are the
    /// data its signature is made over (ReflectionHelper.ObjectToSignatureData).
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

        /// <summary>
        /// NotExecuted until a run; ExecutionPending while Run works and after a run without error
        /// (the branch task then makes it Executed, or Aborted when canceled); Failed when the run
        /// was refused or its script failed.
        /// </summary>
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
        [IncludeInSignature]
        public string GlobalID { get; set; }
        [IncludeInSignature]
        public int MajorVersion { get; set; }
        [IncludeInSignature]
        public int MinorVersion { get; set; }
        [XmlIgnore]
        public string VersionString => $"{MajorVersion}.{MinorVersion}";
        public string VersionDescription { get; set; }
        public string MinRequiredApplicationVersion { get; set; }
        public Categories Category { get; set; }
        [IncludeInSignature]
        public SourceCodeLanguage Language { get; set; }
        public List<string> Keywords { get; set; } = new List<string>();
        public string AppRuntimeCultureInfoName { get; set; }
        public BaseApp_OSBitmask OS_Compatibilty { get; set; } = new BaseApp_OSBitmask();
        [IncludeInSignature]
        public TemplateVendorInfo VendorInfo { get; set; }
        [IncludeInSignature]
        public string TemplateLicenseID { get; set; }
        public string TemplateName { get; set; }
        [XmlIgnore]
        public Version AppVersion => new Version(MajorVersion, MinorVersion);
        /// <summary>
        /// Set by whoever loads the app store for the apps the template licences do not let run
        /// (TemplateLicenseHandler.HasExecuteRights); Run checks the licences itself.
        /// </summary>
        [XmlIgnore]
        public bool IsNotLicensedToolTip { get; set; }
        [IncludeInSignature]
        public string LicenseBinding { get; set; }
        public string Signature { get; set; }
        public string LocalizationLanguageIDs { get; set; }
        /// <summary>
        /// The app's localized texts: per language id (e.g. "en"), the text per item id (the
        /// app's name, description and keywords under the ids below, a parameter's display text
        /// under its name and its description under its name + DescriptionItemSuffix, and any id
        /// the scripts ask for).
        /// </summary>
        public SerializableDictionary<string, SerializableDictionary<string, string>> LocalizationItems { get; set; } = new SerializableDictionary<string, SerializableDictionary<string, string>>();
        /// <summary>The messages the scripts show: per language id, the text per message key.</summary>
        public SerializableDictionary<string, SerializableDictionary<string, string>> LocalizationMessages { get; set; } = new SerializableDictionary<string, SerializableDictionary<string, string>>();
        public byte[] EncodedSmallImage { get; set; }
        public byte[] EncodedLargeImage { get; set; }
        [XmlIgnore]
        public int ImageHeightWidth => 16;
        [XmlIgnore]
        public int LargeImageHeightWidth => 32;

        /// <summary>The app's name in the loaded language, its own name where no text applies.</summary>
        [XmlIgnore]
        public string LocalizedDisplayName => GetLocalizedAppDisplayName(false);
        [XmlIgnore]
        public string LocalizedDescription => GetLocalizationDisplayValue(DescriptionItemID) ?? Description;
        #endregion

        #region State
        [XmlIgnore]
        public Project Project { get; set; }
        [IncludeInSignature]
        public List<BaseScript> Scripts { get; set; } = new List<BaseScript>();
        public List<BaseParameterSignature> ParameterSignatures { get; set; } = new List<BaseParameterSignature>();
        public List<BaseResult> Results { get; set; } = new List<BaseResult>();
        public SerializableDictionary<string, BaseDataObject> Properties { get; set; } = new SerializableDictionary<string, BaseDataObject>();
        public Status ExecutionStatus { get; set; } = Status.NotExecuted;

        private double? _runtime;
        /// <summary>Runtime of the last run in seconds (not saved: 0 until the app ran since loading).</summary>
        [XmlIgnore]
        public double Runtime { get => _runtime ?? 0; set => _runtime = value; }
        /// <summary>The runtime of the last run since loading, null when the app has not run since.</summary>
        [XmlIgnore]
        public double? KnownRuntime => _runtime;
        public bool IsFrozen { get; set; }
        public bool DataMissing { get; set; }
        public long? SizeOnDiskBytes { get; set; }
        /// <summary>The number of rows of the app's table results, empty when it has none.</summary>
        [XmlIgnore]
        public string NumData
        {
            get
            {
                long rows = 0;
                bool any = false;
                foreach (TableReferenceResult tableResult in (Results ?? new List<BaseResult>()).OfType<TableReferenceResult>())
                {
                    try
                    {
                        if (Project?.Database != null && !string.IsNullOrWhiteSpace(tableResult.TableName) && Project.Database.TableExists(tableResult.TableName))
                        {
                            rows += Project.Database.GetTable(tableResult.TableName).GetRowCount();
                            any = true;
                        }
                    }
                    catch (Exception)
                    {
                        // A table that cannot be read counts for nothing.
                    }
                }
                return any ? rows.ToString("N0") : string.Empty;
            }
        }
        /// <summary>One step per run; a frozen app runs nothing.</summary>
        [XmlIgnore]
        public int ProgressSteps => IsFrozen ? 0 : 1;
        /// <summary>True when every parameter signature holds a valid assignment (or its optional value).</summary>
        [XmlIgnore]
        public bool CheckParameterStatus => (ParameterSignatures ?? new List<BaseParameterSignature>()).All(signature => signature == null || signature.ValidateAssignments().IsValid);
        [XmlIgnore]
        public bool HasTableResults => Results != null && Results.Any(result => result is TableReferenceResult);
        [XmlIgnore]
        public bool HasChartResults => Results != null && Results.Any(result => result is ChartResult);
        #endregion

        #region Constructors
        protected BaseApp()
        {
        }

        protected BaseApp(string name, byte[] bytesLarge, byte[] bytesSmall, string description, SourceCodeLanguage language, Categories category, TemplateVendorInfo licenseInfo, Project project)
        {
            Name = name;
            EncodedLargeImage = bytesLarge;
            EncodedSmallImage = bytesSmall;
            Description = description;
            Language = language;
            Category = category;
            VendorInfo = licenseInfo;
            Project = project;
            MajorVersion = 1;
        }
        #endregion

        #region Results and properties
        /// <summary>
        /// Adds a result for the data object (a table, chart, file reference or error result by
        /// its type, else a text result). A result of the same name is replaced in its place.
        /// </summary>
        public BaseResult CreateResult(string name, BaseDataObject dataObject, string functionName)
        {
            BaseResult result = dataObject switch
            {
                TableReferenceDataObject table => new TableReferenceResult(name, table, null, functionName, null, Project),
                ChartDataObject chart => new ChartResult(name, chart, null, functionName, Project),
                FileReferenceDataObject => new FileReferenceResult(name, dataObject, functionName, Project),
                ExceptionDataObject => new ExceptionResult(name, dataObject, functionName, Project),
                _ => new TextResult(name, dataObject, functionName, Project),
            };
            return AddResult(result);
        }

        public TableReferenceResult CreateTableResult(string name, TableReferenceDataObject dataObject, TableLayoutDataObject layout, string functionName, string sourceParameter)
        {
            return (TableReferenceResult)AddResult(new TableReferenceResult(name, dataObject, layout, functionName, sourceParameter, Project));
        }

        public ChartResult CreateChartResult(string name, ChartDataObject dataObject, ChartLayoutDataObject layout, string functionName)
        {
            return (ChartResult)AddResult(new ChartResult(name, dataObject, layout, functionName, Project));
        }

        private BaseResult AddResult(BaseResult result)
        {
            Results ??= new List<BaseResult>();
            // The reference by which nodes and the project find the result: the node holding this app.
            string nodeId = Project?.AppNodes?.Values.FirstOrDefault(node => ReferenceEquals(node?.App, this))?.LocalID;
            if (nodeId != null)
            {
                result.SetPropertyReference(new PropertyReference(nodeId, result.Name));
            }
            int index = Results.FindIndex(existing => existing != null && string.Equals(existing.Name, result.Name, StringComparison.Ordinal));
            if (index >= 0)
            {
                Results[index] = result;
            }
            else
            {
                Results.Add(result);
            }
            return result;
        }

        /// <summary>
        /// Drops the results (their tables stay in the database; see ClearResultsAndDropTables).
        /// A frozen app keeps its results.
        /// </summary>
        public void ClearResults()
        {
            if (IsFrozen)
            {
                return;
            }
            Results?.Clear();
            ExecutionStatus = Status.NotExecuted;
            SizeOnDiskBytes = null;
            DataMissing = false;
        }

        /// <summary>
        /// Clears the results and drops their tables in the background; gives the names of the
        /// tables that could not be dropped. A table that was replaced under the same name in the
        /// meantime is left alone.
        /// </summary>
        public Task<List<string>> ClearResultsAndDropTables()
        {
            var database = Project?.Database;
            var tables = new List<DatabaseWrapper.Table>();
            var tableNames = new List<string>();
            if (database != null && !IsFrozen)
            {
                foreach (TableReferenceResult tableResult in (Results ?? new List<BaseResult>()).OfType<TableReferenceResult>())
                {
                    if (string.IsNullOrWhiteSpace(tableResult.TableName) || tableNames.Contains(tableResult.TableName))
                    {
                        continue;
                    }
                    DatabaseWrapper.Table table = database.TryGetTable(tableResult.TableName);
                    if (table != null)
                    {
                        tables.Add(table);
                        tableNames.Add(tableResult.TableName);
                    }
                }
            }
            ClearResults();
            return Task.Run(() =>
            {
                var notDropped = new List<string>();
                foreach (DatabaseWrapper.Table table in tables)
                {
                    try
                    {
                        database.DropTableIfSame(table);
                    }
                    catch (Exception ex)
                    {
                        AppLogger.Warn(ex, "The table '{0}' of app '{1}' could not be dropped.", table.GetName(), Name);
                        notDropped.Add(table.GetName());
                    }
                }
                return notDropped;
            });
        }

        /// <summary>A frozen app keeps its properties along with its results.</summary>
        public void ClearProperties()
        {
            if (IsFrozen)
            {
                return;
            }
            Properties?.Clear();
        }

        /// <summary>Sums the size of the tables of the table results on disk.</summary>
        public void MeasureSizeOnDisk()
        {
            long size = 0;
            var counted = new HashSet<string>(StringComparer.Ordinal);
            foreach (TableReferenceResult tableResult in (Results ?? new List<BaseResult>()).OfType<TableReferenceResult>())
            {
                try
                {
                    if (Project?.Database != null && !string.IsNullOrWhiteSpace(tableResult.TableName)
                        && counted.Add(tableResult.TableName) && Project.Database.TableExists(tableResult.TableName))
                    {
                        size += Project.Database.GetTable(tableResult.TableName).GetPhysicalSizeInByte();
                    }
                }
                catch (Exception ex)
                {
                    AppLogger.Warn(ex, "The size of table '{0}' of app '{1}' could not be measured.", tableResult.TableName, Name);
                }
            }
            SizeOnDiskBytes = size;
        }
        #endregion

        #region Copy, load, freeze
        /// <summary>
        /// A deep copy (through its XML form) bound to project; without keepResults it starts
        /// unexecuted, unfrozen and without results and properties.
        /// </summary>
        public BaseApp Clone(bool keepResults, Project project)
        {
            BaseApp clone = CloneFactory<BaseApp>.GetClone(this);
            if (keepResults)
            {
                clone._runtime = _runtime;
            }
            else
            {
                clone.Results = new List<BaseResult>();
                clone.Properties = new SerializableDictionary<string, BaseDataObject>();
                clone.ExecutionStatus = Status.NotExecuted;
                clone.IsFrozen = false;
                clone.DataMissing = false;
                clone.SizeOnDiskBytes = null;
            }
            clone.IsNotLicensedToolTip = IsNotLicensedToolTip;
            clone.RebuildAfterLoad(project);
            return clone;
        }

        /// <summary>Binds the app, its results and its assignments to project after loading.</summary>
        public void RebuildAfterLoad(Project project)
        {
            Project = project;
            Scripts ??= new List<BaseScript>();
            ParameterSignatures ??= new List<BaseParameterSignature>();
            Results ??= new List<BaseResult>();
            Properties ??= new SerializableDictionary<string, BaseDataObject>();
            foreach (BaseResult result in Results)
            {
                if (result != null)
                {
                    result.Project = project;
                }
            }
            foreach (BaseParameterSignature signature in ParameterSignatures)
            {
                foreach (BaseAssignment assignment in signature?.Assignments ?? new List<BaseAssignment>())
                {
                    if (assignment != null)
                    {
                        assignment.Project = project;
                        if (assignment.DataObject is ColumnMappingDataObject mapping)
                        {
                            mapping.Project = project;
                            foreach (var settings in (mapping.ColumnLanes ?? new()).SelectMany(lane => lane ?? new()))
                            {
                                settings?.RebuildAfterLoad(project);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marks the app frozen: its results (backed up by its node, AppNodeHandler.FreezeApp)
        /// are kept through runs and clearing.
        /// </summary>
        public void FreezeApp()
        {
            IsFrozen = true;
        }

        /// <summary>Lifts the freeze: the next run clears and recomputes the results.</summary>
        public void UnFreezeApp()
        {
            IsFrozen = false;
        }
        #endregion

        #region Parameters, layouts
        public bool ParameterSignatureExists(string parameterName)
        {
            return GetParameterSignature(parameterName) != null;
        }

        /// <summary>The signature of the name, null when the app has none.</summary>
        public BaseParameterSignature GetParameterSignature(string parameterName)
        {
            return ParameterSignatures?.FirstOrDefault(signature => signature != null && string.Equals(signature.Name, parameterName, StringComparison.Ordinal));
        }

        /// <summary>The layout of the column in the first table result that has one, null when none has.</summary>
        public ColumnLayoutDataObject GetColumnLayout(string columnName)
        {
            foreach (TableReferenceResult tableResult in (Results ?? new List<BaseResult>()).OfType<TableReferenceResult>())
            {
                ColumnLayoutDataObject layout = tableResult.Layout?.GetColumnLayout(columnName);
                if (layout != null)
                {
                    return layout;
                }
            }
            return null;
        }

        /// <summary>The column's position in the layouts, -1 when none sets one.</summary>
        public int GetColumnPosition(string columnName)
        {
            return GetColumnLayout(columnName)?.Position ?? -1;
        }

        /// <summary>The column's width in the layouts, NaN when none sets one.</summary>
        public double GetColumnWidth(string columnName)
        {
            return GetColumnLayout(columnName)?.Width ?? double.NaN;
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
    }
}
