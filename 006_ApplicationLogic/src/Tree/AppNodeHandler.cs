/*
 * Wraps one app as a node of the project tree and drives its execution, display and persistence.
 * Execute clears the node's results, runs the app, then pushes table layouts down from the parent
 * and raises change notifications before passing size and runtime totals up the tree. Display
 * members read the wrapped App; a collapsed node that has executable children shows sums over its
 * subtree instead of its own figures. The signature check result is cached per app and per
 * snapshot of the signed strings. Freezing materializes tables, queues backup jobs and waits for
 * them. Every node is registered in Project.AppNodes under its LocalID, which must be unique.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;
using System.Text.RegularExpressions;
using OAAppFrame.Handlers;
using ApplicationLogic.Apps;
using ApplicationLogic.DataObjects.Results;
using ApplicationLogic.Tasks;
using ApplicationLogic.DatabaseWrapper.Columns;
using Result = ApplicationLogic.DataObjects.Results.BaseResult;
using ApplicationLogic.Results.ResultRestore;
using ApplicationLogic.Exceptions;
using ApplicationLogic.DataTypes.DataObjects.Layouts;
using ApplicationLogic.DataObjects;
using ApplicationLogic.Helper;
using OAAppFrame;
using OAAppFrame.Common;
using System;
using ApplicationLogic.Licensing;

namespace ApplicationLogic.Tree
{
    /// <summary>
    /// XmlInclude lets the XML serializer write and read SwitchNodeHandler instances wherever an
    /// AppNodeHandler is declared.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(SwitchNodeHandler))]
	// App nodes are the nodes in the project tree that hold an app.
	// An app node handler runs the app and displays its results.
	public class AppNodeHandler : ExecutableNodeHandler
	{
        // When set, clearing results and properties does not cascade to child nodes
        static bool DisableClear = false;

        // Signature status caching
        private BaseApp _signatureCheckedApp = null;
        /// <summary>
        /// Snapshot of the strings returned by GetSignedContent at the last check; it is compared
        /// by reference, not by text.
        /// </summary>
        private string[] _signatureCheckedContent = null;
        /// <summary>
        /// Last signature check result; 0 means the signature is valid, and any other value makes
        /// HasInvalidSignature true.
        /// </summary>
        private int _signatureErrorCode = 0;
        /// <summary>
        /// Filled only when the last check failed, because the hash is used only to look up custom
        /// app reviews.
        /// </summary>
        private string _signatureHash = null;

        /// <summary>
        /// Raised through RaiseScriptFunctionEvent with this node as the sender.
        /// </summary>
        public event EventHandler<ScriptFunctionEventArgs> ScriptFunctionEvent;

		/// <summary>
		/// Many display members below dereference App without a null check, so it has to be set
		/// before the node is bound or shown.
		/// </summary>
		public BaseApp App { get; set; }

        /// <summary>
        /// Chooses the handler type from the app: a SwitchApp gets a SwitchNodeHandler and any
        /// other app gets a plain AppNodeHandler.
        /// </summary>
        public static AppNodeHandler Create(BaseApp app, Project project)
        {
            if (app is SwitchApp)
            {
                return new SwitchNodeHandler(app, project);
            }
            else
            {
                return new AppNodeHandler(app, project);
            }
        }

        /// <summary>
        /// Derived from App on every read, so it is not written to XML.
        /// </summary>
        [XmlIgnore]
        public bool IsSwitch => App is SwitchApp;

        /// <summary>
        /// Returns false at once for a non-switch app and changes nothing. Otherwise it clears
        /// results and properties (cascading to children unless DisableClear is set), lets the
        /// switch decide, marks the app Executed whether or not it branched, and refreshes
        /// bindings. The returned flag is whatever SwitchApp.Evaluate reports.
        /// </summary>
        public bool EvaluateSwitch(BaseCancelableTask task, bool repeatsExecute = false)
        {
            if (App is not SwitchApp switchApp)
            {
                return false;
            }

            ClearResults();
            ClearProperties();

            bool didBranch = switchApp.Evaluate(this, task, repeatsExecute);

            App.ExecutionStatus = BaseApp.Status.Executed;

            UpdateAll();
            return didBranch;
        }

		/// <summary>
		/// The setter renames the app only when App is set; the getter returns the localized name
		/// rather than the raw Name it writes.
		/// </summary>
		public override string DisplayName { get => App.LocalizedDisplayName; set { if (App != null) App.Name = value; } }
        public override int ImageHeightWidth => App.ImageHeightWidth;
        public override int LargeImageHeightWidth => App.LargeImageHeightWidth;

        public override byte[] DisplayImageBytes => App.EncodedSmallImage;
        public override byte[] LargeDisplayImageBytes => App.EncodedLargeImage;

        public override object Item => App;

        public string Description => App.Description;

        /// <summary>
        /// A collapsed node with executable children shows the subtree total; otherwise it shows
        /// its own runtime formatted from OwnRuntime.
        /// </summary>
        public override string Runtime
        {
            get
            {
                if (!ShowsOwnFigures) { return GetTotalRuntime(); }
                return FormatRuntime(OwnRuntime);
            }
        }

        /// <summary>
        /// Not serialized; frozen apps report 0.0, and KnownRuntime supplies the measured value,
        /// which may itself be null.
        /// </summary>
        [XmlIgnore]
        // Non-serialized own runtime, null when node not executed since last loaded from disk
        public double? OwnRuntime
        {
            get
            {
                if (App == null) { return null; }
                if (App.IsFrozen) { return 0.0; }
                return App.KnownRuntime;
            }
        }

        /// <summary>
        /// True when the node is expanded or has no executable children. For example, a collapsed
        /// app with one child app shows sums, and an expanded one shows its own values.
        /// </summary>
        private bool ShowsOwnFigures => Expanded || !HasExecutableChildren;

        /// <summary>
        /// Only children that are ExecutableNodeHandlers count, so other child node types do not
        /// turn on summing.
        /// </summary>
        private bool HasExecutableChildren
        {
            get
            {
                foreach (var child in Children)
                {
                    if (child is ExecutableNodeHandler) { return true; }
                }
                return false;
            }
        }

        /// <summary>
        /// Tooltip precedence: the sum notice for collapsed parents, then missing result data, then
        /// zero bytes on disk despite table results; null means no explanation is shown.
        /// </summary>
        protected override string SizeExplanation
        {
            get
            {
                var lng = Application.LanguageHandler.AllText;
                if (!ShowsOwnFigures) { return lng.ToolTips.T_TreeSizeSumTooltip; }
                if (App.DataMissing) { return lng.Messages.Errors.T_ResultDataMissingPreview; }
                if (GetSizeOnHardDrive() == 0 && App.HasTableResults) { return lng.ToolTips.T_TreeSizeNoOwnDataTooltip; }
                return null;
            }
        }

        /// <summary>
        /// Tooltip precedence matches SizeExplanation: the sum notice, then frozen, then runtime
        /// not measured (OwnRuntime null).
        /// </summary>
        protected override string RuntimeExplanation
        {
            get
            {
                var lng = Application.LanguageHandler.AllText;
                if (!ShowsOwnFigures) { return lng.ToolTips.T_TreeSizeSumTooltip; }
                if (App.IsFrozen) { return lng.ToolTips.T_TreeRuntimeFrozenTooltip; }
                if (OwnRuntime == null) { return lng.ToolTips.T_TreeRuntimeNotMeasuredTooltip; }
                return null;
            }
        }

        public override string NumData => App.NumData;
        public override string DisplayValue => "";

        //
        // Tree structure information
        //

        // A local ID is used to persist identity of a node across several runs of the application.
        public string LocalID
        {
            get;
            set;
        }

        /// <summary>
        /// Returns null when no culture name is configured or when GetCultureInfo rejects the
        /// trimmed name, because the catch swallows the exception; callers must handle null.
        /// </summary>
        public CultureInfo GetCultureInfoForRuntime()
        {
            if (App != null && !string.IsNullOrWhiteSpace(App.AppRuntimeCultureInfoName))
            {
                try
                {
                    return CultureInfo.GetCultureInfo(App.AppRuntimeCultureInfoName.Trim());
                }
                catch
                {
                    // do nothing
                }
            }
            return null;
        }

        /// <summary>
        /// Replaces the whole badge list, so it holds at most one entry afterwards; passing null
        /// just empties it.
        /// </summary>
        public void AddBadgeData(ReferenceBadgeData newBadgeData)
        {
            ReferenceBadgeList.Clear();

            if (newBadgeData != null)
            {
                ReferenceBadgeList.Add(newBadgeData);
            }
        }

        public override string ResultTooltip => GetResultTooltip();

        /// <summary>
        /// Besides building the text, it gives every result that lacks a PropRef a new reference
        /// built from this node's LocalID and the result name. A result may count as both project
        /// and export result. For example, 2 project and 1 export results give both formatted
        /// phrases joined and then trimmed; with no such results it returns null.
        /// </summary>
        private string GetResultTooltip()
        {
            if (App.Results == null || App.Results.Count == 0) { return null; }
            int projectResultCount = 0;
            int exportResultCount = 0;
            foreach (var res in App.Results)
            {
                // Some scripts create different results templates of the same TableRef result.
                // Create missing utility links at this point as well.
                if (res.PropRef == null)
                {
                    res.SetPropertyReference(new PropertyReference(LocalID, res.Name));
                }

                if (res != null && res.IsProjectResult) { projectResultCount++; }
                if (res != null && res.IsExportResult) { exportResultCount++; }
            }

            if (projectResultCount + exportResultCount > 0)
            {
                string tooltip = string.Empty;
                if (projectResultCount > 0)
                {
                    tooltip += string.Format(Application.LanguageHandler.AllText.ToolTips.T1_NodeProjectResults, projectResultCount);
                }
                if (exportResultCount > 0)
                {
                    tooltip += string.Format(Application.LanguageHandler.AllText.ToolTips.T1_NodeProjectExportResults, exportResultCount);
                }
                if (!string.IsNullOrWhiteSpace(tooltip)) { return tooltip.Trim(); }
            }
            return null;
        }

        /// <summary>
        /// Runs the same PropRef back-fill as the tooltip, then picks the icon: both kinds gives
        /// the mixed icon, only project results the plain one, only export results the green one.
        /// An empty key with size 0 means no icon.
        /// </summary>
        public Tuple<string, int> ResultStatusImageKeyAndSize
        {
            get
            {
                if (App.Results == null || App.Results.Count == 0) { return Tuple.Create(string.Empty, 0); }
                bool needsProjectResult = false;
                bool needsExport = false;
                foreach (var res in App.Results)
                {
                    // Some scripts create different results templates of the same TableRef result.
                    // Create missing utility links at this point as well.
                    if (res.PropRef == null)
                    {
                        res.SetPropertyReference(new PropertyReference(LocalID, res.Name));
                    }

                    if (res != null && res.IsProjectResult) { needsProjectResult = true; }
                    if (res != null && res.IsExportResult) { needsExport = true; }
                }

                if (!needsProjectResult && !needsExport) { return Tuple.Create(string.Empty, 0); }
                if (needsProjectResult && needsExport) { return Tuple.Create("manually_scheduled_mixed", 16); }
                if (needsProjectResult) { return Tuple.Create("manually_scheduled", 16); }
                if (needsExport) { return Tuple.Create("manually_scheduled_green", 16); }
                return Tuple.Create(string.Empty, 0);
            }
        }

        /// <summary>
        /// Checked in priority order: frozen (with the update variant while a restore job runs for
        /// this LocalID), invalid signature (with a variant once reviewed), a collapsed node whose
        /// subtree has a failure, then the app's own execution status.
        /// </summary>
        public override Tuple<string, int> StatusImageKeyAndSize
		{
			get
			{
				if (App.IsFrozen) { return Project.ResultRestore.IsRestoreJobRunningForNode(LocalID) ? Tuple.Create("snowflake_update", 16) : Tuple.Create("snowflake", 16); }
				if (HasInvalidSignature) { return Tuple.Create(IsReviewedCustomApp ? "remove_button_ok" : "remove_button", 16); }
                if (!Expanded && ChildFailed()) { return Tuple.Create("delete", 16); }
				if (App.ExecutionStatus == BaseApp.Status.Executed ) { return Tuple.Create("ok", 16); }
				if (App.ExecutionStatus == BaseApp.Status.Aborted) { return Tuple.Create("ok_partial", 16); }
				if (App.ExecutionStatus == BaseApp.Status.Failed ) { return Tuple.Create("delete", 16); }
				return Tuple.Create(string.Empty, 0);
			}
		}

        // Recompute and cache the signature verification result only when the app identity / signed content
        // changes.
        [XmlIgnore]
        public int SignatureErrorCode
        {
            get
            {
                // Each read rebuilds the signed-content array and re-runs CheckSignature only if
                // the App instance changed or any slot now holds a different string object; a new
                // string with equal text still forces a recheck.
                var app = App;
                if (app == null) { return 0; }
                var content = GetSignedContent(app);
                if (!ReferenceEquals(_signatureCheckedApp, app) || !IsSameContent(_signatureCheckedContent, content))
                {
                    _signatureErrorCode = CheckSignature(app);
                    _signatureCheckedApp = app;
                    _signatureCheckedContent = content;
                    // The hash is stored only for failed checks; after a successful check it is
                    // reset to null.
                    _signatureHash = (_signatureErrorCode == 0) ? null : HashSignature(app);
                }
                return _signatureErrorCode;
            }
        }

        // Hash of the app's normalized signature as seen by this node, or null if unavailable.
        [XmlIgnore]
        public string SignatureHash
        {
            get
            {
                // Reading SignatureErrorCode first refreshes the cache, so the hash returned
                // belongs to the current app and content.
                _ = SignatureErrorCode;
                return _signatureHash;
            }
        }

        /// <summary>
        /// True only for a failed signature whose hash is recorded in CustomAppReviews.
        /// </summary>
        [XmlIgnore]
        public bool IsReviewedCustomApp => HasInvalidSignature && CustomAppReviews.IsReviewed(SignatureHash);

        [XmlIgnore]
        public override bool HasInvalidSignature => SignatureErrorCode != 0;

        /// <summary>
        /// Null for valid signatures; otherwise the reviewed or unreviewed message is formatted
        /// with the error code.
        /// </summary>
        [XmlIgnore]
        public override string StatusTooltip
        {
            get
            {
                if (!HasInvalidSignature) { return null; }
                return string.Format(IsReviewedCustomApp
                    ? Application.LanguageHandler.AllText.ToolTips.T1_NodeAppSignatureCheckFailedReviewed
                    : Application.LanguageHandler.AllText.ToolTips.T1_NodeAppSignatureCheckFailed, SignatureErrorCode);
            }
        }

        /// <summary>
        /// Returns the second item of the normalized signature tuple; it returns null for a blank
        /// signature or when normalization throws FormatException.
        /// </summary>
        private static string HashSignature(BaseApp app)
        {
            if (string.IsNullOrWhiteSpace(app.Signature)) { return null; }
            try
            {
                return ApplicationLogic.Licensing.SignatureListFormat.NormalizeSignature(app.Signature).Item2;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns 0, treated as valid, while the node has no Project or application. Any exception
        /// from the app's own check becomes the fixed code 7106, logged with the app name, global
        /// ID and version.
        /// </summary>
        private int CheckSignature(BaseApp app)
        {
            var application = Project?.Application;
            if (application == null) { return 0; }
            try
            {
                return app.CheckSignature(application);
            }
            catch (Exception)
            {
                int code = 7106;
                BaseApp.AppLogger.Error($"Signature check failed for app '{app.Name}' ({app.GlobalID}, version {app.VersionString}). Internal error number {code}.");
                return code;
            }
        }

        /// <summary>
        /// Layout: slot 0 is the signature, 1 the GlobalID, 2 the license binding, then one
        /// encrypted source per script. For example, an app with 2 scripts yields 5 slots, and a
        /// null script list yields only the first 3.
        /// </summary>
        private static string[] GetSignedContent(BaseApp app)
        {
            int ScriptCount = app.Scripts?.Count ?? 0;
            var content = new string[3 + ScriptCount];
            content[0] = app.Signature;
            content[1] = app.GlobalID;
            content[2] = app.LicenseBinding;
            for (int i = 0; i < ScriptCount; i++)
            {
                content[3 + i] = app.Scripts![i]?.EncrypredSourceCode;
            }
            return content;
        }

        /// <summary>
        /// A null previous snapshot (no check yet) or a changed script count always counts as
        /// different; otherwise each slot must be the identical string instance.
        /// </summary>
        private static bool IsSameContent(string[] previous, string[] current)
        {
            if (previous == null || previous.Length != current.Length) { return false; }
            for (int i = 0; i < current.Length; i++)
            {
                if (!ReferenceEquals(previous[i], current[i])) { return false; }
            }
            return true;
        }

        /// <summary>
        /// Applies to every table reference result that has a layout: pulling from the parent is
        /// turned off, replace-local is set back to true and the target table reference name is
        /// cleared. Other result types are left untouched.
        /// </summary>
        public void DisablePullParentTableLayout_AllResults()
        {
            foreach(var result in App.Results)
            {
                if (result is TableReferenceResult tbl)
                {
                    if (tbl.Layout != null)
                    {
                        tbl.Layout.PullParentTableLayout = false;
                        tbl.Layout.PullParentTableLayoutReplaceLocal = true;
                        tbl.Layout.PullParentTableLayoutTabRefName = null;
                    }
                }
            }
        }

        /// <summary>
        /// True as soon as any table reference result pulls its layout from the parent.
        /// </summary>
        public bool IsPullParentTableLayout()
        {
            foreach (var result in App.Results)
            {
                if (result is TableReferenceResult tbl)
                {
                    if (tbl.Layout.PullParentTableLayout)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True as soon as any table reference result lets children inherit its layout.
        /// </summary>
        public bool IsInheritTableLayout()
        {
            foreach (var result in App.Results)
            {
                if (result is TableReferenceResult tbl)
                {
                    if (tbl.Layout.InheritTableLayout)
                    {
                        return true;
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Only the presence of a TableReferenceResult matters; the cast variable is not read.
        /// </summary>
        public bool HasTableReferenceResult()
        {           
            foreach (var result in App.Results)
            {
                if (result is TableReferenceResult tbl)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Null when the app has no table reference results. The brush icon shows when the node
        /// keeps its own layout, or when it pulls but its parent app does not offer one to inherit.
        /// When pulling under a group node or a parent app that inherits, it returns an empty key,
        /// meaning no indicator.
        /// </summary>
        public override Tuple<string, int> LayoutIndicatorKeyAndSize
        {
            get
            {
                if (HasTableReferenceResult())
                {
                    if (!IsPullParentTableLayout())
                    {
                        return Tuple.Create("tool_brush", 16);
                    }
                    else
                    {
                        var parent = ParentHandler as AppNodeHandler;
                        if(parent != null && !parent.IsInheritTableLayout())
                        {                                                      
                               return Tuple.Create("tool_brush", 16);
                        }                        
                    }

                    return Tuple.Create(string.Empty, 0);
                }

                return null;
            }
        }

		/// <summary>
		/// Shows "-" when result data is missing, its own formatted size for expanded or leaf
		/// nodes, and the subtree total otherwise.
		/// </summary>
		public override string SizeOnHardDrive
		{
            get
            {
                if (ShowsOwnFigures)
                {
                    return (App.DataMissing ? "-" : StringFunctions.FileSizeNotation(GetSizeOnHardDrive()));
                }
                else
                {
                    return GetTotalFileSize();
                }
            }
		}

        /// <summary>
        /// Not serialized; it only carries a flag set from outside and is announced through
        /// UpdateAll.
        /// </summary>
        [XmlIgnore]
        public bool IsTemplateNewer { get; set; }

        /// <summary>
        /// Raw stored flag; the public getter applies the vendor check on top of it.
        /// </summary>
        private bool _IsReleaseCandidate = false;

        /// <summary>
        /// Setting true is not enough: the getter returns true only when the app has vendor info
        /// whose GUID is an active vendor key, so it can read false right after being set.
        /// </summary>
        public bool IsReleaseCandidate
        {
            get
            {
                if (_IsReleaseCandidate)
                {
                    if (App?.VendorInfo != null)
                    {
                        return OAAppFrame.Licensing.VendorKeyRegistry.IsActiveVendorGuid(App.VendorInfo.VendorGuid);
                    }
                }
                return false;
            }
            set
            {
                _IsReleaseCandidate = value;
            }
        }

        /// <summary>
        /// Shown only in developer mode, and then it follows IsReleaseCandidate.
        /// </summary>
        [XmlIgnore]
        public override bool IsReleaseCandidateDisplay
        {
            get
            {
                if (!Project.Application.IsInDeveloperMode) { return false; }
                return IsReleaseCandidate;
            }
        }

        /// <summary>
        /// Counts 0 bytes when result data is missing or the app has no measured size.
        /// </summary>
        private long GetSizeOnHardDrive()
        {
            if (App.DataMissing) { return 0; }
            return App.SizeOnDiskBytes ?? 0;
        }

        /// <summary>
        /// Includes this node's own status, then recurses only through child app nodes, so
        /// descendants of child group nodes are not inspected.
        /// </summary>
        private bool ChildFailed()
        {
            if (App.ExecutionStatus == BaseApp.Status.Failed ) { return true; }

            foreach (var child in Children)
            {
                if (child is AppNodeHandler childApp)
                {
                    if (childApp.ChildFailed())
                    {
                        return true;
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Raises change notifications for the computed properties so bound views read them again;
        /// a new computed property that the view shows has to be added here to refresh.
        /// </summary>
        public override void UpdateAll()
		{
            base.UpdateAll();
			UpdateProperty("StatusImageKeyAndSize");
            UpdateProperty("ResultStatusImageKeyAndSize");
            UpdateProperty("ResultTooltip");
            UpdateProperty("LayoutIndicatorKeyAndSize");
            UpdateProperty("NumData");
            UpdateProperty("IsTemplateNewer");
            UpdateProperty("IsReleaseCandidate");
            UpdateProperty("IsReleaseCandidateDisplay");           
            UpdateProperty("HasInvalidSignature");
            UpdateProperty("StatusTooltip");
            UpdateProperty("ReferenceBadgeList");
        }

		// Constructor for serialization
		protected AppNodeHandler()
		{
		}

		// Constructor for the actual GUI app usage.
		public AppNodeHandler(BaseApp app , Project project) 
			: base(project)
		{
			// The node works on a copy of the given app, so the template app stays unchanged.
			// LocalID is assigned after App because DisplayName reads from it; the GUID keeps IDs
			// unique when names repeat.
			App = app.Clone(false, project);
            LocalID = DisplayName + "_" + Guid.NewGuid().ToString();
        }

        public AppNodeHandler(AppNodeHandler other)
			: base(other.Project)
		{
			// Takes the other node's App instance and LocalID instead of cloning, so both nodes
			// refer to the same app and carry the same registry key.
			App = other.App;
            LocalID = other.LocalID;
		}

		/// <summary>
		/// Throws an OAException if the LocalID is already in Project.AppNodes; on success the
		/// project is told that its node set changed.
		/// </summary>
		public void RegisterNode()
		{
            NodeLogger.Info($"Register Node '{DisplayName} (LocalID: {LocalID})'");

            if (Project.AppNodes.ContainsKey(LocalID))
            {
                throw new OAException(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_AppAlreadyRegistered, LocalID), 0, null);
            }
            else
            {
                Project.AppNodes.Add(LocalID, this);
                Project.MarkNodeSetChanged();
            }
		}

		/// <summary>
		/// Removes by LocalID and marks the node set changed in every case.
		/// </summary>
		public void UnRegisterNode()
		{
            NodeLogger.Info($"Deregister Node '{DisplayName} (LocalID: {LocalID})'");

            Project.AppNodes.Remove(LocalID);
            Project.MarkNodeSetChanged();
		}

		/// <summary>
		/// Each call creates a new task bound to this node.
		/// </summary>
		public override ExecuteAppTask GetExecuteTask()
		{
			return new ExecuteAppTask(this);
		}

        // Test
        public void Test(ExecuteAppTask task)
        {
            // Delegates to the app, passing this node and the task.
            App.RunTest(this, task);
        }

        // Search code
        public SortedDictionary<string, SortedDictionary<int, string>> SearchCode(ExecuteAppTask task, string pattern, bool isCaseSensitive)
        {
            // Returns the app's nested sorted result map as produced by PerformCodeSearch.
            return App.PerformCodeSearch(Project, this, task, pattern, isCaseSensitive);
        }

        // Search code
        public SortedDictionary<string, SortedDictionary<int, string>> SearchCode(ExecuteAppTask task, Regex rxSearch)
        {
            // Same search as above, but matching with a prepared Regex.
            return App.PerformCodeSearch(Project, this, task, rxSearch);
        }

        // Execute this and any descendants. A failure determined by node logic should throw OperationCanceledException with the reason,
        // so that OperationCanceledException always means that this node has failed (no exceptions for child nodes).
        // Other exceptions can be thrown to represent failures independent of the node logic, e.g. DatabaseOperation exceptions.
        internal override void Execute(ExecuteAppTask task)
        {
            if (!App.IsFrozen)
            {
                ClearResults();
                ClearProperties();
            }

            App.Run(this, task);
            FreshExecute = true;

            ProcessLayoutInheritance();
            UpdateAll();
            NotifyTotalsChangedUpwards();
        }

        // A layout can be inherited by several app nodes in a row
        // A layout update required if a change above in a tree happened
        private bool DropLayoutDownwardsRequired()
        {
            foreach (var child in Children)
            {
                if (child is AppNodeHandler childApp)
                {
                    foreach(var result in childApp.App.Results)
                    {
                        if (result is TableReferenceResult childTblRef)
                        {
                            if (childTblRef.Layout != null && childTblRef.Layout.PullParentTableLayout)
                            {
                                return true;
                            }
                        }
                    }
                }
                else if(child is GroupNodeHandler childGrp)
                {
                    return true; // Update required  
                }
            }
            return false;
        }


        /// <summary>
        /// Skips the walk when no direct child needs it. Child apps are called with
        /// isUpdateChainFromAbove set, which flags them for a layout refresh instead of importing
        /// now; the walk then continues into children of apps and of group nodes.
        /// </summary>
        public void ProcessLayoutInheritanceChainDownwards()
        {
            if(!DropLayoutDownwardsRequired())
            {
                return;
            }

            foreach (var child in Children)
            {
                if (child is AppNodeHandler childApp)
                {
                    childApp.ProcessLayoutInheritance(true);

                    if(childApp.Children.Count > 0)
                    {
                        childApp.ProcessLayoutInheritanceChainDownwards();
                    }
                }
                else if(child is GroupNodeHandler childGrp)
                {
                    if(childGrp.Children.Count > 0)
                    {
                        childGrp.ProcessLayoutInheritanceChainDownwards();
                    }                  
                }
            }
        }

        // After a node has been executed in the Taskpool, the layout inheritance needs to be processed
        // (Inheritance cannot be processed within a node - does not work, when whd update occurs after a node is run)
        public void ProcessLayoutInheritance(bool isUpdateChainFromAbove = false)
        {
            // Each table reference result first has LayoutRefreshRequired reset; only results that
            // pull the parent layout under an existing parent go further.
            foreach (var result in App.Results)
            {
                if (result is TableReferenceResult tblRef)
                {
                    tblRef.LayoutRefreshRequired = false;

                    // If child is not top app node
                    if(tblRef.Layout.PullParentTableLayout && ParentHandler != null)
                    {
                        if (isUpdateChainFromAbove)
                        {
                            // Coming from an ancestor's update, the result is only flagged and the
                            // method returns at once, so later results are left as they are and
                            // the indicator notification at the end is not raised.
                            tblRef.LayoutRefreshRequired = true;
                            return;
                        }

                        // The database table's current columns are the reference set that decides
                        // which parent columns can be used.
                        var baseColumns = tblRef.Project.Database.GetTable(tblRef.TableName).GetAllColumns();

                        // Clear the existing headers and replace with the latest information
                        tblRef.Layout.ParentTableRefInfoList.Clear();

                        // Only an app or group parent can supply a layout; for any other parent
                        // this stays null and nothing is imported, though the header list is
                        // already cleared.
                        TableLayoutInheritanceWrapper parentInheritance = null;
                        if (ParentHandler is AppNodeHandler parentApp)
                        {
                            parentInheritance = parentApp.GetCompatibleTableLayout(baseColumns, tblRef.Layout.PullParentTableLayoutTabRefName);
                        }
                        else if (ParentHandler is GroupNodeHandler parentGrp)
                        {
                            parentInheritance= parentGrp.GetCompatibleTableLayout(baseColumns, tblRef.Layout.PullParentTableLayoutTabRefName);
                        }

                        if (parentInheritance != null)
                        {
                            // Records which table reference the layout came from.
                            tblRef.Layout.LastLayoutInheritanceFromTableRef = parentInheritance.TableReference;

                            // Do not reposition columns, replace only - need to be performedbefore merge
                            // Also column name check
                            var useParentLayout = CloneFactory<TableLayoutDataObject>.GetClone(parentInheritance.TableLayout);
                            useParentLayout.RemoveAllColumnsNotMatchingBaseColumns(baseColumns, parentInheritance.ParentTableColumnsList);

                            /// Replace local layout
                            if (tblRef.Layout.PullParentTableLayoutReplaceLocal)
                            {
                                // Clear(false) drops the local layout before the merge when the
                                // result is set to replace rather than combine.
                                tblRef.Layout.Clear(false);
                            }

                            // Import copy of parent header information as a merge      
                            tblRef.Layout.ImportParentTableRefInfos(parentInheritance.ParentTableReferencesSet);
                            // Headers are imported first, then the trimmed parent layout is merged
                            // into the local one.
                            tblRef.Layout.ImportMerge(useParentLayout);
                        }
                    }
                }
            }

            // Refreshes the layout indicator, which depends on the pull settings handled above.
            UpdateProperty("LayoutIndicatorKeyAndSize");
        }

        // Needed to trigger node to indicate link
        public void DisplayLink()
        {
			// Only raises the notification; StatusImageKeyAndSize recomputes the icon from the
			// current state.
			UpdateProperty("StatusImageKeyAndSize");
        }

        // Needed to trigger node to hide link
        public void HideLink()
        {
			// Same notification as DisplayLink; both rely on the getter to decide what is shown.
			UpdateProperty("StatusImageKeyAndSize");
        }
        
		/// <summary>
        /// Freezes this app by shielding it from upstream changes.
		/// </summary>
		/// <param name="task">Task.</param>
		public void FreezeApp(NonCancelableTask task)
		{
			// Nodes with neither table nor chart results skip the backup work and go straight to
			// the final check, without clearing JobExceptions first.
			if (App.HasTableResults || App.HasChartResults)
			{
				// Discard existing backups of this node
				foreach (var pathAndProjDataName in Project.ResultRestore.ClearNodeResults(LocalID))
				{
					Project.DiscardBackupFile(pathAndProjDataName);
				}
                // Earlier job exceptions are cleared so that the final check reflects only this
                // freeze.
                Project.ResultRestore.ClearJobExceptions();

                // If any table fails to materialize, the method returns without freezing; the
                // recorded exceptions stay in JobExceptions.
                if(!MaterializeTableResults())
                {
                    return;
                }

                // Measures all items in the result folder - backup missing at this point
                // This triggers a Raise property changed - UpdateTotalRuntimesUpwards() cannot be used within due to recursion
                App.MeasureSizeOnDisk();

                // Reset node runtime - total runtime of node parents is unchanged
                NotifyTotalsChangedUpwards();

                // When remaining table results are created as files, their names are reserved here for enqueued jobs
                int pendingFastJobs = 0;
                // Every table, chart or freezable text result gets one backup job, passed its
                // index in App.Results. For example, 2 tables, 1 chart and one plain text result
                // give 3 pending jobs.
                for (int i = 0; i < App.Results.Count; i++)
                {
                    if (App.Results[i] is TableReferenceResult || App.Results[i] is ChartResult
                        || (App.Results[i] is TextResult t && t.DataObject is FreezableTextDataObject))
                    {
                        pendingFastJobs++;
                        Project.ResultRestore.CreateResultBackupFile(Project, App.Results[i], LocalID, this, i);
                    }
                }

                // Shadow output results are created alongside their primary backups
                var shadowBackupRefs = Project.ResultRestore.GetRequiredShadowBackupRefs();
                if (shadowBackupRefs != null && shadowBackupRefs.Count > 0)
                {
                    // Shadow backups add to the same count, so 3 primary plus 2 shadow jobs make
                    // the wait below expect 5.
                    pendingFastJobs += shadowBackupRefs.Count;
                    Project.ResultRestore.CreateShadowBackupFiles(Project, shadowBackupRefs, LocalID, this);
                }

                // The jobs register themselves on pool threads, and the wait below sees a job only
                // once it has: so first wait (10 s at most) until they have registered their files.
                System.Threading.SpinWait.SpinUntil(() => Project.ResultRestore.GetRegisteredBackupFiles(LocalID).Count >= pendingFastJobs, TimeSpan.FromSeconds(10));

                // Wait for freeze completion - exceptions logged in project.ResultRestore.jobExceptions
                _ = Project.WaitForResultStoreIdle(pendingFastJobs, task).Result;
            }

            // The app is marked frozen only when no job recorded an exception; otherwise its state
            // is left as it was.
            if (Project.ResultRestore.JobExceptions.Count == 0)
            {
                App.FreezeApp();
                UpdateProperty("StatusImageKeyAndSize");
            }
        }

        /// <summary>
        /// Materializes dynamic table results (e.g. NewElements views) as static tables before freezing.
        /// Returns false and collects all exceptions into Project.ResultRestore.JobExceptions on failure.
        /// </summary>
        private bool MaterializeTableResults()
        {
            // Each table result is tried on its own, so one failure does not stop the rest; blank
            // table names and tables missing from the database are skipped, not counted as
            // failures.
            bool allSucceeded = true;

            for (int i = 0; i < App.Results.Count; i++)
            {
                if (App.Results[i] is TableReferenceResult tableRef)
                {
                    try
                    {
                        if (string.IsNullOrWhiteSpace(tableRef.TableName))
                        {
                            continue;
                        }

                        if (!Project.Database.TableExists(tableRef.TableName))
                        {
                            continue;
                        }

                        Project.Database.GetTable(tableRef.TableName).Rebase();
                    }
                    catch (Exception ex)
                    {
                        allSucceeded = false;
                        // The label names this method and the result so the entry can be told
                        // apart in JobExceptions.
                        Project.ResultRestore.AddJobException($"MaterializeTableResults(): {tableRef.Name}", tableRef.TableName, ex);
                    }
                }
            }

            return allSucceeded;
        }

        /// <summary>
        /// UnFreezes this app.
        /// </summary>
        public void UnFreezeApp()
        {
            // For every backup registered under this LocalID, both the backup file and the project
            // data stored with it are discarded before the app is unfrozen.
            foreach (var pathAndProjDataName in Project.ResultRestore.ClearNodeResults(LocalID))
            {
                Project.DiscardBackupFile(pathAndProjDataName);
                Project.DiscardProjectData(LocalID, pathAndProjDataName);
            }

            App.UnFreezeApp();
            UpdateProperty("StatusImageKeyAndSize");
            // Totals are pushed upward after unfreezing because the node's own size and runtime
            // change.
            NotifyTotalsChangedUpwards();
        }

        /// <summary>
        /// Should be called if a node is loaded or duplicated within the application, to make sure the new result listing is drawn accordingly.
        /// </summary>
        public void ImportResultBackups(bool doAsync = false)
        {
            // Returns quietly when the project or its restore information is missing or empty, or
            // when nothing is registered for this LocalID.
            if (Project == null || Project.ResultRestore == null || Project.ResultRestore.RestoreInfoDict == null || Project.ResultRestore.RestoreInfoDict.Count == 0)
            {
                return;
            }

            var restoreInfos = Project.ResultRestore.GetRestoreInfos(LocalID);
            if (restoreInfos == null || restoreInfos.Count == 0)
            {
                return;
            }

            if (doAsync)
            {
                // The async variant only starts the restore; the status below is set to Executed
                // right away, while data may still be loading.
                Project.ResultRestore.RestoreResultsAsync(Project, restoreInfos, this);
            }
            else
            {
                Project.ResultRestore.RestoreResults(Project, restoreInfos, this);
            }
            App.ExecutionStatus = BaseApp.Status.Executed;
        }

        public TableLayoutInheritanceWrapper GetCompatibleTableLayout(List<BaseColumn> columns, string lookforTabRefName = null)
        {
           // Asks the app for a layout matching the columns, optionally restricted to a named
           // table reference.
           var reply = App.GetCompatibleTableLayout(columns, lookforTabRefName);

            if (reply != null)
            {
                // switchNodes will not actually accept a cascade where they are not placed within the parent group
                if (reply.TableLayout.PullParentTableLayout)
                {                   
                    if (ParentHandler != null)
                    {
                        if (ParentHandler is AppNodeHandler parentApp)
                        {
                            return parentApp.GetCompatibleTableLayout(columns, lookforTabRefName);

                        }
                    }
                    if (ParentHandler != null )
                    {
                        if (ParentHandler is GroupNodeHandler parentGrp)
                        {
                            return parentGrp.GetCompatibleTableLayout(columns, lookforTabRefName);
                        }
                    }
                }
                return reply;
            }
            return null;
        }

        /// <summary>
        /// Passes through the app's answer; null means no layout for that column.
        /// </summary>
        public ColumnLayoutDataObject GetColumnLayout(string colName)
        {
            var reply = App.GetColumnLayout(colName);

            if (reply != null)
            {
                return reply;
            }
            return null;
        }
        
        /// <summary>
        /// Returns -1 unchanged; otherwise it shifts the position by depth. For example,
        /// CountParents() of 3 and a multiplier of 10 turn position 2 into 2 + 2 × 10 = 22.
        /// </summary>
        private int GetColumnPosition(string colName)
        {
            var reply = App.GetColumnPosition(colName);

            if (reply != -1)
            {
                int ancestorCount = CountParents() - 1;
                return reply + (ancestorCount * App.Project.Application.UserSettings.NodeDepthMuliplier);
            }
            return -1;
        }

        /// <summary>
        /// NaN signals that no width is known for the column.
        /// </summary>
        private double GetColumnWidth(string colName)
        {
            double reply = App.GetColumnWidth(colName);

            if (!double.IsNaN(reply))
            {
                return reply;
            }
            return double.NaN;
        }

        // After loading a project, unloaded references need to be rebuilt
        public override void RebuildNodesAfterLoad(Project project, bool registerNodes, bool assignNewLocalIDs = false)
        {
            // Order matters: Project and the app are rebuilt first, then each child gets its
            // ParentHandler before its own rebuild, so children register before this node.
            Logging.TraceEnterMethods();

            Project = project;
            App.RebuildAfterLoad(project);

            foreach (var child in Children)
            {
                child.ParentHandler = this; // Parent may be a group node, so app needs to be notified
                child.RebuildNodesAfterLoad(project, registerNodes, assignNewLocalIDs);
            }

            if (assignNewLocalIDs)
            {
                // New IDs are assigned before registration so that the registry uses the new key;
                // pasted copies need this to avoid clashing with the originals.
                LocalID = DisplayName + "_" + Guid.NewGuid().ToString();
            }

            if (registerNodes)
            {
                RegisterNode();
            }
            Logging.TraceLeaveMethods();
        }

        // Produce a copy with cleared properties and results
        public override BaseNodeHandler Clone(bool withChildren, bool replaceLocalNodeIDs, bool registerNode)
        {           
            // The clone starts without properties and results; clearing cascades to its children
            // unless DisableClear is set.
            var clonedNode = base.Clone(withChildren, replaceLocalNodeIDs, registerNode) as AppNodeHandler;
            clonedNode.ClearProperties();
            clonedNode.ClearResults();
            if (registerNode)
            {
                // Adds the clone to Project.AppNodes directly rather than through RegisterNode, so
                // there is no log entry and no MarkNodeSetChanged call.
                Project.AppNodes.Add(clonedNode.LocalID, clonedNode);
            }
            return clonedNode;
        }

		public override void RemoveSelf()
        {
            // The base removal runs first, then the app's data is cleared and the LocalID leaves
            // the registry.
            base.RemoveSelf();
            App.ClearProperties();
            App.ClearResults();
            UnRegisterNode();
        }

        // Delete everything that is referenced within properties and results
        public override void CleanUp()
        {
            base.CleanUp();
            // Also drops take-over undo entries kept for this LocalID; this is skipped when the
            // app has no project.
            App.Project?.RemoveAppTakeOverUndo(LocalID);
            App.ClearProperties();
            App.ClearResults();
            UnRegisterNode();
        }

        // Steps needed after a Clone with Register, do not dispose of children
        public override void CleanAfterCopy()
        {
            // Adds nothing to the base behaviour.
            base.CleanAfterCopy();          
        }

		// Total steps needed to completely execute this node and its descendants
		public override int CountProgressSteps()
		{
            // Sums the app's own steps with those of every executable descendant. For example, 3
            // own steps and children with 2 and 4 give 9.
            int cProgressSteps = App.ProgressSteps;
            foreach (var child in Children)
			{
                if (child is ExecutableNodeHandler childExe)
                {
                    cProgressSteps += childExe.CountProgressSteps();                
                }
			}
			return cProgressSteps;
		}

        // Test if we can assume that we have a result ready for export
        public bool IsThisOrChildFrozen()
        {
            // Recurses only through child app nodes, like ChildFailed.
            if (App.IsFrozen) { return true; }
            foreach (var child in Children)
            {
                if (child is AppNodeHandler childApp)
                {
                    if (childApp.IsThisOrChildFrozen())
                    {
                        return true;
                    }
                }
            }
            return false;
        }


        #region AvoidCleaning

        /// <summary>
        /// The flag is static, so it stops cascading clears for every node until
        /// TurnOnChildClearing is called.
        /// </summary>
        public static void TurnOffChildClearing()
        {
            DisableClear = true;
        }

        /// <summary>
        /// Restores cascading clears for all nodes.
        /// </summary>
        public static void TurnOnChildClearing()
        {
            DisableClear = false;;
        }


        #endregion

        public override void ClearResults()
        {
            // The own results are always cleared and bindings refreshed. When DisableClear is set,
            // it returns before clearing children and before notifying totals upward.
            App.ClearResults();
            UpdateAll();

            if (DisableClear)
            {
                return;
            }

            foreach (var child in Children)
            {
                if(child is ExecutableNodeHandler executableChild)
                {
                    executableChild.ClearResults();
                }      
            }
            // Each cleared child has already notified upward during its own clear; this call
            // covers this node's change.
            NotifyTotalsChangedUpwards();
        }

        public override void ClearProperties()
        {
            // Unlike ClearResults, this raises no property notifications; it follows the same
            // DisableClear rule for children.
            App.ClearProperties();

            if (DisableClear)
            {
                return;
            }

            foreach (var child in Children)
            {
                if (child is ExecutableNodeHandler executableChild)
                {
                    executableChild.ClearProperties();
                }
            }
        }

        public int SetAppIcon(byte[] iconBytes, int pixelHeight, string iconPath)
        {
            // Only 16 and 32 pixel icons are accepted; the return value echoes the accepted size.
            // Any other height raises an OAException with code 100 that names iconPath, which is
            // used only for that message.
            if (pixelHeight == 16)
            {
                App.EncodedSmallImage = iconBytes;
                UpdateProperty("DisplayImageBytes");
                return 16;
            }
            else if (pixelHeight == 32)
            {
                App.EncodedLargeImage = iconBytes;
                UpdateProperty("LargeDisplayImageBytes");
                return 32;
            }
            else throw new OAException(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_WrongIconDimensions, iconPath), 100, null);
        }

        public override string ToString()
        {
            // Returns the localized display name rather than the LocalID.
            return DisplayName;
        }

        public void RaiseScriptFunctionEvent(ScriptFunctionEventArgs args)
        {
            // Nothing happens when no handler is subscribed.
            ScriptFunctionEvent?.Invoke(this, args);
        }

        internal override long CalcTotalFileSize()
        {
            // Own bytes plus every executable descendant's total. For example, 1,000 own bytes and
            // children with 500 and 0 give 1,500.
            var reply = GetSizeOnHardDrive();
            foreach (var child in Children)
            {
                if (child is ExecutableNodeHandler childExe)
                {
                    reply += childExe.CalcTotalFileSize();
                }
            }
            return reply;
        }

    }
}
