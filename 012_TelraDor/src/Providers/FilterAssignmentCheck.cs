using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using ApplicationLogic;
using ApplicationLogic.Apps;
using ApplicationLogic.Assignments;
using ApplicationLogic.DataObjects;
using ApplicationLogic.DataObjects.ColumnMappingSettings;
using ApplicationLogic.DataObjects.ColumnMappingSettings.Filters;
using ApplicationLogic.DatabaseWrapper;
using ApplicationLogic.ParameterSignatures;
using ApplicationLogic.Tree;

namespace TelraDor.Providers
{
    /// <summary>
    /// Validates a call to an 'Apply Filter' parameter before anything is written, and works out
    /// the complete conditions an edit would leave behind.
    ///
    /// All problems of one call are collected first, so the agent is told about everything at
    /// once rather than being drip-fed one complaint per attempt. Until the list comes out
    /// empty, nothing is written.
    /// </summary>
    internal sealed class FilterAssignmentCheck
    {
        /// <summary>The most conditions, and rows, a call may name.</summary>
        internal const int MaxConditions = 200;

        /// <summary>Beyond this a condition's value is not a sensible thing to compare with.</summary>
        private const int MaxValueLength = 4000;

        /// <summary>The longest column, criterion, node or item name taken.</summary>
        internal const int MaxNameLength = 200;

        /// <summary>Enough to repair the call in one round trip; the rest is noise.</summary>
        private const int MaxReportedComplaints = 40;

        /// <summary>The condition fields that may arrive on a 'conditions'/'add' object.</summary>
        internal static readonly string[] ConditionFields =
            { "lane", "column", "criteria", "value", "fromNode", "fromResult", "fromParameter", "options" };

        /// <summary>
        /// The fields that may arrive on a 'change' object. No 'lane' - a changed condition keeps
        /// the row it is in, and moving one anywhere else is a remove plus an add.
        /// </summary>
        internal static readonly string[] ChangeFields =
            { "position", "column", "criteria", "value", "fromNode", "fromResult", "fromParameter", "options" };

        /// <summary>The comparison options a text condition takes.</summary>
        internal static readonly string[] TextOptions = { "caseSensitive", "trimText" };

        private readonly List<string> _complaints = new List<string>();
        private int _suppressed;

        /// <summary>
        /// Filled by <see cref="Run"/> with every condition that checked out.
        /// </summary>
        public List<OaxCheckedCondition> Accepted { get; } = new List<OaxCheckedCondition>();

        /// <summary>
        /// Filled by <see cref="RunEdits"/>: every surviving and every new condition, carrying
        /// its row, with empty rows already closed up.
        /// </summary>
        public List<OaxTargetCondition> Target { get; } = new List<OaxTargetCondition>();

        /// <summary>
        /// Rows that cannot survive this edit, for stating truthfully what the change throws
        /// away. Zero after <see cref="Run"/>.
        /// </summary>
        public int RowsDropped { get; private set; }

        /// <summary>
        /// A fingerprint of the conditions the mapping held when this check looked at it - see
        /// <see cref="FingerprintOf"/>. Filled by <see cref="RunEdits"/> only.
        /// </summary>
        public string ExistingFingerprint { get; private set; }

        /// <summary>
        /// The filter parameter checked against. Filled by <see cref="Run"/> or
        /// <see cref="RunEdits"/>.
        /// </summary>
        public ColumnMappingParameterSignature Signature { get; private set; }

        /// <summary>The table mapping the parameter holds right now; null when it has none.</summary>
        public ColumnMappingDataObject Mapping { get; private set; }

        /// <summary>
        /// The parameter's minimum number of conditions, when this call would leave fewer than
        /// that.
        /// </summary>
        public int? BelowMinColumns { get; private set; }

        /// <summary>
        /// A new table this call names itself with 'fromNode' and 'fromResult'. Null for
        /// <see cref="RunEdits"/>, which cannot change the table.
        /// </summary>
        public OaxTableSource NewSource { get; private set; }

        /// <summary>
        /// True when this call rebuilds an existing mapping from zero on a new source - only
        /// ever set when 'replaceMapping' was requested.
        /// </summary>
        public bool Replacing { get; private set; }

        /// <summary>
        /// Checks conditions to append, against the named filter parameter's own column mapping.
        /// <paramref name="conditions"/> are the RAW objects; nothing is applied by this call.
        /// </summary>
        public void Run(OaxProjectAccess access, AppNodeHandler subject, string parameterName,
            string listName, IReadOnlyList<OaxToolArguments> conditions, string sourceNodeId = null,
            string sourceResultName = null, bool replaceMapping = false)
        {
            // A null node gets the same message as a node without an app.
            var app = subject?.App;
            if (app == null)
            {
                Complain("This node has no app, so it has no parameters to filter on.");
                return;
            }

            if (!FindParameter(app, parameterName))
                return;

            if (!ReleasesAllow(access))
                return;

            var columnTypes = ResolveSourceColumns(access, subject, parameterName,
                sourceNodeId, sourceResultName, canCreate: true, replaceMapping);
            if (columnTypes == null)
                return;

            // This only complains and does not stop, so the per-condition problems still get
            // reported alongside it.
            if (conditions.Count > Signature.MaxColumns)
                Complain($"'{parameterName}' takes at most {Signature.MaxColumns} " +
                         $"{(Signature.MaxColumns == 1 ? "condition" : "conditions")}, and this call " +
                         $"carries {conditions.Count}.");

            var lanesUsed = new HashSet<int>();
            var index = 0;
            foreach (var fields in conditions)
            {
                var where = $"{listName}[{index}]";
                index++;
                try
                {
                    // The callers catch OaxArgumentException, so one malformed condition does not
                    // stop the others from being checked.
                    CheckCondition(access, subject, where, fields, columnTypes, lanesUsed);
                }
                catch (OaxArgumentException ex)
                {
                    // The rest of the conditions can still be checked.
                    Complain(ex.Message);
                }
            }

            // Gaps are only a complaint for Run. RunEdits closes them up in BuildTarget instead.
            CheckLanes(lanesUsed);

            // This is not a complaint: too few conditions is left for the caller to judge through
            // BelowMinColumns.
            if (conditions.Count < Signature.MinColumns)
                BelowMinColumns = Signature.MinColumns;
        }

        /// <summary>
        /// Checks an edit - some existing conditions changed in place, some removed, some new -
        /// against the named filter parameter's own column mapping. Unlike <see cref="Run"/>,
        /// whose result is appended to what is already there, this one's result is what the step
        /// ends up with: <see cref="Target"/> is the complete list the change would leave, with
        /// empty rows closed up.
        /// </summary>
        public void RunEdits(OaxProjectAccess access, AppNodeHandler subject, string parameterName,
            IReadOnlyList<OaxToolArguments> change, IReadOnlyList<int> remove,
            IReadOnlyList<OaxToolArguments> add)
        {
            var app = subject?.App;
            if (app == null)
            {
                Complain("This node has no app, so it has no parameters to filter on.");
                return;
            }

            if (!FindParameter(app, parameterName))
                return;

            if (!ReleasesAllow(access))
                return;

            // Unlike Run, an edit needs a mapping that already exists - there is nothing there
            // to change otherwise.
            var columnTypes = ResolveSourceColumns(access, subject, parameterName,
                null, null, canCreate: false, false);
            if (columnTypes == null)
                return;

            // Every 'position' in change and remove indexes into this flattened list.
            var existing = FlattenExisting();
            // The fingerprint is taken before any check on the request, so it always describes the
            // mapping as it was looked at.
            ExistingFingerprint = FingerprintOf(existing);

            // change, remove and add must not be null; an empty list stands for 'nothing of this
            // kind'.
            if (change.Count == 0 && remove.Count == 0 && add.Count == 0)
            {
                Complain("This call asks for nothing: 'change', 'remove' and 'add' are all empty.");
                return;
            }

            var changed = ResolveChanges(access, subject, existing, columnTypes, change);
            var removed = ResolveRemovals(existing.Count, remove);
            var added = ResolveAdditions(access, subject, columnTypes, add);

            BuildTarget(existing, changed, removed, added);

            // Capacity and minimum are judged only on a Target built from a request that checked
            // out completely. A partly rejected edit would give meaningless counts.
            if (Complaints.Count > 0)
                return;

            if (Target.Count > Signature.MaxColumns)
                Complain($"'{parameterName}' takes at most {Signature.MaxColumns} " +
                         $"{(Signature.MaxColumns == 1 ? "condition" : "conditions")}, and this call " +
                         $"would leave {Target.Count}.");

            // BuildTarget has already set RowsDropped. With nothing left it comes to every
            // distinct row there was.
            if (Target.Count == 0)
                // Nothing is left, so every row there was is gone.
                RowsDropped = existing.Select(entry => entry.Lane).Distinct().Count();

            if (Target.Count < Signature.MinColumns)
                BelowMinColumns = Signature.MinColumns;
        }

        /// <summary>
        /// Finds the named parameter on the node and only takes a filter on - says what it is
        /// instead, in both cases before anything else is considered.
        /// </summary>
        private bool FindParameter(BaseApp app, string parameterName)
        {
            var signature = ParameterAssignmentCheck.FindSignature(app, parameterName);
            if (signature == null)
            {
                Complain($"'{parameterName}' is not a parameter of this node. Read the parameter names " +
                         "from oax_get_project_node; they are case sensitive matches of what it reports.");
                return false;
            }

            // The exact type, not 'is'.
            if (signature.GetType() != typeof(ColumnMappingParameterSignature))
            {
                Complain($"'{parameterName}' is not a column mapping; it holds " +
                         $"{ParameterAssignmentCheck.TypeNameOf(signature)}. Set that kind of parameter with " +
                         "oax_set_parameters.");
                return false;
            }

            var mapping = (ColumnMappingParameterSignature) signature;
            if (!mapping.CanFilter)
            {
                // The mode is reported in this order: sorting over aggregation over import
                // mapping.
                var kind = mapping.CanSort ? "sorting" : mapping.CanAggregate ? "aggregation"
                         : mapping.IsImportMapping ? "an import mapping" : "a plain column selection";
                var where = mapping.IsImportMapping
                    ? " Change its columns, their target types and formats with oax_set_import_mapping."
                    : " Set its columns - and their sort direction or aggregate function - with " +
                      "oax_set_column_mapping.";
                Complain($"'{parameterName}' is not a filter: it is {kind}.{where} Only filter " +
                         "mappings take conditions, and oax_get_project_node reports which one a " +
                         "parameter is in, in its 'mode' field.");
                return false;
            }

            // Confidential and hidden parameters are refused only after the kind is known, so the
            // agent still learns it has the right kind of parameter.
            if (mapping.IsSensible)
            {
                Complain($"'{parameterName}' is marked confidential. Its content is not read out here and " +
                         "not written here either - the user sets it in the application.");
                return false;
            }

            if (mapping.IsHidden)
            {
                Complain($"'{parameterName}' is hidden: the app fills it itself, and the dialog does not " +
                         "show it. Setting it from outside would overwrite what the app computed.");
                return false;
            }

            // Signature is set only on success, and everything after this relies on it.
            Signature = mapping;
            return true;
        }

        /// <summary>
        /// Both <see cref="OaxReleaseLevel.ParameterValues"/> and
        /// <see cref="OaxReleaseLevel.ColumnNames"/> have to be released here - a filter names
        /// columns and replaces parameter values.
        /// </summary>
        private bool ReleasesAllow(OaxProjectAccess access)
        {
            // A missing access counts as no release at all.
            var levels = access?.Levels ?? OaxReleaseLevel.None;
            // Each level must be fully present in the flags; holding one of the two is not enough.
            var hasParameters = (levels & OaxReleaseLevel.ParameterValues) == OaxReleaseLevel.ParameterValues;
            var hasColumns = (levels & OaxReleaseLevel.ColumnNames) == OaxReleaseLevel.ColumnNames;
            if (hasParameters && hasColumns)
                return true;
            Complain("A filter cannot be checked with the releases in force: it names columns of the " +
                     "source table and replaces the conditions that are there, so it needs both the " +
                     "parameter values and the column names to be released. Ask the user to release " +
                     "them for this session, or describe the filter to them and let them enter it themselves.");
            return false;
        }

        /// <summary>
        /// Reads the already-linked table's columns, or resolves a new table from 'fromNode' and
        /// 'fromResult' when the parameter has no mapping yet, or replaces the existing mapping's
        /// table when <paramref name="replaceMapping"/> is set. Null, with a complaint, when no
        /// columns can be read.
        /// </summary>
        private Dictionary<string, string> ResolveSourceColumns(OaxProjectAccess access, AppNodeHandler subject,
            string parameterName, string sourceNodeId, string sourceResultName, bool canCreate,
            bool replaceMapping)
        {
            // The first value assignment that carries a column mapping is taken. A null assignment
            // list leaves Mapping null.
            Mapping = Signature.Assignments?.OfType<ValueAssignment>()
                          .Select(assignment => assignment.DataObject as ColumnMappingDataObject)
                          .FirstOrDefault(candidate => candidate != null);

            // Only the node id decides whether a new source was named; TableSourceCheck.Resolve
            // judges the result name.
            var fromNode = !string.IsNullOrWhiteSpace(sourceNodeId);

            // Without a mapping, a named source creates one and Replacing stays false. With a
            // mapping, a source is only accepted together with replaceMapping.
            if (Mapping == null)
            {
                if (replaceMapping)
                {
                    Complain($"'{parameterName}' has no column mapping, so there is nothing to replace. " +
                             "Leave 'replaceMapping' out: with 'fromNode' and 'fromResult' this call " +
                             "creates the mapping along with the filter, which is the outcome you are " +
                             "asking for.");
                    return null;
                }
                if (!fromNode)
                {
                    Complain(canCreate
                        ? $"'{parameterName}' has no column mapping yet, so there is no source table to " +
                          "filter on. Name one with 'fromNode' and 'fromResult' and this call creates " +
                          "the mapping along with the filter - or the user picks a source table in the " +
                          "dialog, or it comes with the step when it is inserted."
                        : $"'{parameterName}' has no column mapping yet, so there are no conditions to " +
                          "edit and no source table to filter on. Create the filter with " +
                          "oax_set_filter, which takes 'fromNode' and 'fromResult' for exactly this - " +
                          "then edit its conditions here.");
                    return null;
                }

                // TableSourceCheck reports its own problems through Complain, so null here needs
                // no further message.
                NewSource = TableSourceCheck.Resolve(access, subject, parameterName,
                    sourceNodeId, sourceResultName, Complain);
                if (NewSource == null)
                    return null;

                // A new source is read from the session's project, an existing one from the
                // mapping's own project.
                var fresh = ColumnTypesOf(access?.Project, NewSource.TableName);
                // An empty column list is treated the same as an unreadable table.
                if (fresh == null || fresh.Count == 0)
                {
                    Complain($"The source table named for '{parameterName}' cannot be read, although the " +
                             "step it comes from reports it. Ask the user to run that step again " +
                             "before this call is repeated.");
                    return null;
                }
                return fresh;
            }

            if (replaceMapping && !fromNode)
            {
                Complain($"'replaceMapping' asks for the mapping of '{parameterName}' to be rebuilt, but no " +
                         "source table is named. Send 'fromNode' and 'fromResult' beside it. To keep the " +
                         "source it has and only set the filter, leave 'replaceMapping' out.");
                return null;
            }
            if (fromNode && !replaceMapping)
            {
                Complain($"'{parameterName}' already has a column mapping. To keep it and only set the filter, " +
                         "leave 'fromNode' and 'fromResult' out. To point it at a DIFFERENT table, send " +
                         "'replaceMapping': true beside them together with the COMPLETE set of conditions " +
                         "for the new table - everything the mapping holds now is discarded then, its " +
                         "columns included, so every condition has to name a column of the new table.");
                return null;
            }

            // The mapping is rebuilt on the new table, so every condition is checked against it.
            if (replaceMapping)
            {
                NewSource = TableSourceCheck.Resolve(access, subject, parameterName,
                    sourceNodeId, sourceResultName, Complain);
                if (NewSource == null)
                    return null;

                var replaced = ColumnTypesOf(access?.Project, NewSource.TableName);
                if (replaced == null || replaced.Count == 0)
                {
                    Complain($"The source table named for '{parameterName}' cannot be read, although the " +
                             "step it comes from reports it. Ask the user to run that step again " +
                             "before this call is repeated.");
                    return null;
                }
                Replacing = true;
                return replaced;
            }

            string tableName;
            try
            {
                // Reading TableName can throw, and a throw is treated as having no table.
                tableName = Mapping.TableName;
            }
            catch (Exception)
            {
                tableName = null;
            }
            if (string.IsNullOrEmpty(tableName))
            {
                // A link to a node whose table is not there yet, or no link at all.
                var dead = !string.IsNullOrEmpty(Mapping.Reference?.NodeID);
                Complain(dead
                    ? $"The source table of '{parameterName}' is linked but does not exist yet: the step it " +
                      "comes from has not run. Ask the user to run that step first - until then there " +
                      "are no columns to filter on and nothing here can be checked."
                    : $"'{parameterName}' has no source table linked. A filter needs one - the user links " +
                      "it in the parameter dialog, or it comes with the step when it is inserted.");
                return null;
            }

            var columnTypes = ColumnTypesOf(Mapping?.Project, tableName);
            if (columnTypes == null || columnTypes.Count == 0)
            {
                Complain($"The source table of '{parameterName}' cannot be read, which is the normal " +
                         "state before the step above has run. Ask the user to run that step first; " +
                         "until then there are no columns to filter on and nothing here can be checked.");
                return null;
            }
            return columnTypes;
        }

        /// <summary>
        /// The source table's columns with their type names (<see cref="OaxColumnTypeName"/>);
        /// null when the table cannot be read.
        /// </summary>
        internal static Dictionary<string, string> ColumnTypesOf(Project project, string tableName)
        {
            try
            {
                if (project == null || !project.Database.TableExists(tableName))
                    return null;
                // Ordinal comparison makes column names case-sensitive. A later column with the
                // same name overwrites the earlier one, and unnamed columns are skipped.
                var result = new Dictionary<string, string>(StringComparer.Ordinal);
                foreach (var column in project.Database.GetTable(tableName).GetAllColumns())
                {
                    var name = column?.GetName();
                    if (!string.IsNullOrEmpty(name))
                        result[name] = OaxColumnTypeName.Of(column);
                }
                return result;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Everything about one condition this call would append. <paramref name="where"/> names it
        /// in every complaint. The lanes used are collected for <see cref="CheckLanes"/>.
        /// </summary>
        private void CheckCondition(OaxProjectAccess access, AppNodeHandler subject, string where,
            OaxToolArguments fields, Dictionary<string, string> columnTypes, HashSet<int> lanes)
        {
            // The lane defaults to row 0 and must lie in 0..MaxConditions-1.
            var lane = fields.GetInt("lane", 0, 0, MaxConditions - 1);
            // The lane is recorded before any other check, so a condition rejected further down
            // still occupies its row. CheckLanes then reports no false gap on top of the real
            // complaint.
            lanes.Add(lane);

            var columnName = fields.GetString("column", MaxNameLength, required: true);
            if (!columnTypes.TryGetValue(columnName, out var columnDataType))
            {
                Complain($"{where}: the source table has no column named '{columnName}'. Read the column " +
                         "names from the mapping in oax_get_project_node - they are case sensitive.");
                return;
            }

            if (!FilterCriteriaCatalogue.KnowsColumnType(columnDataType))
            {
                Complain($"{where}: '{columnName}' is of a kind this cannot filter on" +
                         $"{(columnDataType == null ? string.Empty : $" ({columnDataType})")}.");
                return;
            }

            if (!AllowedByParameter(Signature.AllowedColumnType, columnDataType))
            {
                Complain($"{where}: '{columnName}' is a {columnDataType} column, and this parameter only " +
                         $"takes {Signature.AllowedColumnType} columns.");
                return;
            }

            var criteria = fields.GetString("criteria", MaxNameLength, required: true);
            if (!FilterCriteriaCatalogue.TryGetValueKind(columnDataType, criteria, out var valueKind))
            {
                var offered = FilterCriteriaCatalogue.CriteriaFor(columnDataType);
                Complain($"{where}: '{criteria}' is not a criterion the application offers on a " +
                         $"{columnDataType} column. These are, in the order the dialog lists them: " +
                         $"{string.Join(", ", offered)}.");
                return;
            }

            var hasValue = fields.Has("value");
            var hasNode = fields.Has("fromNode");
            var hasResult = fields.Has("fromResult");
            var hasParameter = fields.Has("fromParameter");
            var linked = hasNode || hasResult || hasParameter;
            var kind = valueKind;

            // Each value kind has its own rule: None takes neither value nor link, Reference takes
            // only a link, and every other kind takes exactly one of the two.
            if (kind == OaxFilterValueKind.None)
            {
                if (hasValue || linked)
                {
                    Complain($"{where}: '{criteria}' is the comparison itself and takes no value - " +
                             "remove 'value' and any 'fromNode'.");
                    return;
                }
            }
            else if (kind == OaxFilterValueKind.Reference)
            {
                if (hasValue)
                {
                    Complain($"{where}: '{criteria}' compares against another node, not against a value. " +
                             "Send fromNode with fromResult or fromParameter.");
                    return;
                }
                if (!linked)
                {
                    Complain($"{where}: '{criteria}' needs the node it compares against - send fromNode " +
                             "with fromResult or fromParameter.");
                    return;
                }
            }
            else
            {
                if (hasValue && linked)
                {
                    Complain($"{where}: send either a value or a link to another node, not both.");
                    return;
                }
                if (!hasValue && !linked)
                {
                    Complain($"{where}: '{criteria}' compares against something - send 'value', or " +
                             "fromNode with fromResult or fromParameter.");
                    return;
                }
            }

            // Options are checked before the value, so a bad option and a bad value are both
            // reported in the same round.
            var (caseSensitive, trimText) = CheckOptions(where, fields, columnDataType, kind);

            object value = null;
            string targetLocalId = null;
            string targetItem = null;
            var toResult = false;

            if (linked)
            {
                var reference = CheckReference(access, subject, where, fields, columnDataType, kind);
                if (reference == null)
                    return;
                targetLocalId = reference.TargetLocalId;
                targetItem = reference.TargetItem;
                toResult = reference.ToResult;
            }
            else if (kind != OaxFilterValueKind.None && !TryReadValue(where, fields, columnDataType, criteria, kind, out value))
            {
                return;
            }

            Accepted.Add(new OaxCheckedCondition
            {
                Lane = lane,
                Column = columnName,
                ColumnDataType = columnDataType,
                Criteria = criteria,
                ValueKind = kind,
                Value = value,
                TargetLocalId = targetLocalId,
                TargetItem = targetItem,
                ToResult = toResult,
                // Null = not stated.
                CaseSensitive = caseSensitive,
                TrimText = trimText,
                KeepAssignmentOf = null,
            });
        }

        /// <summary>
        /// The mapping's conditions, flattened IN ORDER with the lane each one belongs to - exactly
        /// the order <see cref="ColumnMappingDataObject.ColumnLanes"/> holds them in, and the one
        /// 'position' refers to.
        /// </summary>
        private List<(int Lane, ColumnMappingSettings Settings)> FlattenExisting()
        {
            var result = new List<(int Lane, ColumnMappingSettings Settings)>();
            var lanes = Mapping?.ColumnLanes;
            if (lanes == null)
                return result;
            for (var lane = 0; lane < lanes.Count; lane++)
            {
                // Null lanes count as empty and null settings are skipped, so they take no
                // position. A lane keeps its index even when lanes before it are empty; for [[],
                // [c]], c is position 0 in lane 1.
                foreach (var setting in lanes[lane] ?? new List<ColumnMappingSettings>())
                {
                    if (setting != null)
                        result.Add((lane, setting));
                }
            }
            return result;
        }

        /// <summary>
        /// One line per existing condition - its lane, its column and its criterion ('?' where the
        /// criterion cannot be read) - joined by '|'.
        /// </summary>
        private static string FingerprintOf(List<(int Lane, ColumnMappingSettings Settings)> existing)
        {
            // Only lane, column and criterion go in, so a change to a condition's value or options
            // alone leaves the fingerprint the same. Two conditions in row 0 and one in row 1 give
            // three parts: '0:…|0:…|1:…'.
            return string.Join("|", existing.Select(entry =>
                $"{entry.Lane}:{entry.Settings.ColumnName}:{FilterAssignmentApply.CriteriaOf(entry.Settings.FilterSettings) ?? "?"}"));
        }

        /// <summary>
        /// Every changed condition once - a duplicated or out-of-range position is a complaint.
        /// </summary>
        private Dictionary<int, OaxCheckedCondition> ResolveChanges(OaxProjectAccess access, AppNodeHandler subject,
            List<(int Lane, ColumnMappingSettings Settings)> existing,
            Dictionary<string, string> columnTypes, IReadOnlyList<OaxToolArguments> change)
        {
            var result = new Dictionary<int, OaxCheckedCondition>();
            var positionsSeen = new HashSet<int>();
            var index = 0;
            foreach (var fields in change)
            {
                var where = $"change[{index}]";
                index++;
                try
                {
                    // A missing 'position' defaults to -1, so it is reported as 'no condition at
                    // position -1' and not silently taken as 0.
                    var position = fields.GetInt("position", -1, 0, MaxConditions - 1);
                    if (position < 0 || position >= existing.Count)
                    {
                        Complain($"{where}: there is no condition at position {position}. The filter has " +
                                 $"{existing.Count}, numbered from 0 - read them again with " +
                                 "oax_get_project_node, because every removal shifts the ones after it.");
                        continue;
                    }
                    // The position is marked as seen before the change is checked, so a second
                    // entry for it is a complaint even when the first one failed.
                    if (!positionsSeen.Add(position))
                    {
                        Complain($"{where}: position {position} appears more than once in 'change'. Say " +
                                 "once what that condition should become.");
                        continue;
                    }

                    var (lane, settings) = existing[position];
                    var checkedChange = CheckChanged(access, subject, where, fields, settings, lane,
                        position, columnTypes);
                    if (checkedChange != null)
                        result[position] = checkedChange;
                }
                catch (OaxArgumentException ex)
                {
                    Complain(ex.Message);
                }
            }
            return result;
        }

        /// <summary>
        /// One complete <see cref="OaxCheckedCondition"/> for a condition that survives - the
        /// lane comes from what is already there. A field that is not given keeps what the
        /// condition already had.
        /// </summary>
        private OaxCheckedCondition CheckChanged(OaxProjectAccess access, AppNodeHandler subject, string where,
            OaxToolArguments fields, ColumnMappingSettings settings, int lane, int position,
            Dictionary<string, string> columnTypes)
        {
            // A field that is left out keeps the stored column, and below the stored criterion, so
            // a change may name only the value.
            var columnName = fields.Has("column")
                ? fields.GetString("column", MaxNameLength, required: false)
                : settings.ColumnName;
            // GetString with required: false may return null, and a Dictionary lookup with a null
            // key throws ArgumentNullException; the empty string simply misses.
            if (!columnTypes.TryGetValue(columnName ?? string.Empty, out var columnDataType))
            {
                Complain($"{where}: the source table has no column named '{columnName}'. Read the column " +
                         "names from the mapping in oax_get_project_node - they are case sensitive.");
                return null;
            }

            if (!FilterCriteriaCatalogue.KnowsColumnType(columnDataType))
            {
                Complain($"{where}: '{columnName}' is of a kind this cannot filter on.");
                return null;
            }

            if (!AllowedByParameter(Signature.AllowedColumnType, columnDataType))
            {
                Complain($"{where}: '{columnName}' is a {columnDataType} column, and this parameter only " +
                         $"takes {Signature.AllowedColumnType} columns.");
                return null;
            }

            // A criterion that cannot be read back has to be restated.
            var criteria = fields.Has("criteria")
                ? fields.GetString("criteria", MaxNameLength, required: false)
                : FilterAssignmentApply.CriteriaOf(settings.FilterSettings);
            if (criteria == null)
            {
                Complain($"{where}: the condition at position {position} carries a criterion this cannot " +
                         "read, so it can only be replaced as a whole - send 'criteria' as well.");
                return null;
            }
            if (!FilterCriteriaCatalogue.TryGetValueKind(columnDataType, criteria, out var valueKind))
            {
                Complain($"{where}: '{criteria}' is not a criterion the application offers on a " +
                         $"{columnDataType} column. These are, in the order the dialog lists them: " +
                         $"{string.Join(", ", FilterCriteriaCatalogue.CriteriaFor(columnDataType))}.");
                return null;
            }

            var hasValue = fields.Has("value");
            var linked = fields.Has("fromNode") || fields.Has("fromResult") || fields.Has("fromParameter");
            // Only the value/link conflict is checked here. A missing comparison is judged by
            // ExistingValueFits, a link by CheckReference, and a value on a value-less criterion
            // below.
            if (hasValue && linked)
            {
                Complain($"{where}: send either a value or a link to another node, not both.");
                return null;
            }

            // Nothing new to say about the comparison - the value already there has to still fit
            // the criterion before it is simply left standing.
            if (!hasValue && !linked && !ExistingValueFits(where, settings.FilterSettings, criteria, valueKind, columnDataType))
                return null;

            var (caseSensitive, trimText) = CheckOptions(where, fields, columnDataType, valueKind);

            object value = null;
            string targetLocalId = null;
            string targetItem = null;
            var toResult = false;

            if (linked)
            {
                var reference = CheckReference(access, subject, where, fields, columnDataType, valueKind);
                if (reference == null)
                    return null;
                targetLocalId = reference.TargetLocalId;
                targetItem = reference.TargetItem;
                toResult = reference.ToResult;
            }
            else if (hasValue)
            {
                if (valueKind == OaxFilterValueKind.None)
                {
                    Complain($"{where}: '{criteria}' is the comparison itself and takes no value.");
                    return null;
                }
                if (!TryReadValue(where, fields, columnDataType, criteria, valueKind, out value))
                    return null;
            }

            return new OaxCheckedCondition
            {
                Lane = lane,
                Column = columnName,
                ColumnDataType = columnDataType,
                Criteria = criteria,
                ValueKind = valueKind,
                Value = value,
                TargetLocalId = targetLocalId,
                TargetItem = targetItem,
                ToResult = toResult,
                // The existing comparison is kept only when neither a value nor a link is given.
                KeepAssignmentOf = hasValue || linked ? null : settings.FilterSettings,
                // Null = not stated, the existing setting is kept.
                CaseSensitive = caseSensitive ?? CaseSensitiveOf(settings.FilterSettings),
                TrimText = trimText ?? TrimTextOf(settings.FilterSettings),
            };
        }

        /// <summary>
        /// Whether the condition's CURRENT value still fits the newly asked criterion, with a
        /// complaint when it does not. Only consulted when this edit gives no value of its own.
        /// </summary>
        private bool ExistingValueFits(string where, BaseFilterSettings settings, string criteria,
            OaxFilterValueKind kind, string columnDataType)
        {
            // A stored link satisfies every kind that takes a comparison, so it is left standing
            // whatever the new criterion is.
            var hasAssignment = settings?.Assignment is ReferenceAssignment;
            if (kind == OaxFilterValueKind.Reference && !hasAssignment)
            {
                Complain($"{where}: '{criteria}' compares against another node, and this condition holds " +
                         "a value - send fromNode with fromResult or fromParameter.");
                return false;
            }
            // From here on the criterion compares against a value and the condition holds a plain
            // one; its data object type must fit.
            if (kind == OaxFilterValueKind.None || hasAssignment)
                return true;

            var held = settings?.Assignment?.FirstAssignedDataObject?.GetType();
            if (held == null)
            {
                Complain($"{where}: this condition has nothing to compare against yet - send 'value'.");
                return false;
            }
            // This is an exact type match, so a data object derived from NumberDataObject does not
            // count as a number.
            if (kind == OaxFilterValueKind.Number && held != typeof(NumberDataObject))
            {
                Complain($"{where}: '{criteria}' compares against a whole number, and this condition holds " +
                         "something else - send 'value' with the number you mean.");
                return false;
            }
            // A number held for a criterion that compares a non-number column is left over from
            // its previous criterion.
            if (kind == OaxFilterValueKind.ColumnValue && held == typeof(NumberDataObject) &&
                columnDataType is not ("WholeNumber" or "RealNumber"))
            {
                Complain($"{where}: '{criteria}' compares against the column's own type, and this " +
                         "condition holds a number from its previous criterion - send 'value'.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// What the condition's <see cref="TextFilterSettings"/> currently hold, ready for
        /// <see cref="OaxCheckedCondition.CaseSensitive"/> - null when the condition is not a
        /// text filter at all, or when the option is off.
        /// </summary>
        private static bool? CaseSensitiveOf(BaseFilterSettings settings)
        {
            // An option that is off yields null rather than false, so downstream it cannot be told
            // apart from 'not stated'.
            return settings is TextFilterSettings text && text.CaseSensitive ? true : null;
        }

        /// <summary>
        /// Like CaseSensitiveOf: true when the stored text filter trims, null otherwise.
        /// </summary>
        private static bool? TrimTextOf(BaseFilterSettings settings)
        {
            return settings is TextFilterSettings text && text.TrimText ? true : null;
        }

        /// <summary>
        /// The positions to remove; one that is not there is a complaint, one named twice is
        /// removed once.
        /// </summary>
        private HashSet<int> ResolveRemovals(int count, IReadOnlyList<int> remove)
        {
            var seen = new HashSet<int>();
            foreach (var position in remove)
            {
                if (position < 0 || position >= count)
                {
                    // A position out of range is reported but does not stop the other removals
                    // from being collected.
                    Complain($"remove: there is no condition at position {position}. The filter has " +
                             $"{count}, numbered from 0 - read them again with oax_get_project_node.");
                    continue;
                }
                // Naming a position twice removes it once, without a complaint.
                seen.Add(position);
            }
            return seen;
        }

        /// <summary>
        /// The conditions the step ends up with - the surviving and changed ones first, in their
        /// original order, then what 'add' appended - with empty rows closed up and the remaining
        /// lanes renumbered to be exactly <c>0..n</c>. Original lane order is kept.
        /// </summary>
        private void BuildTarget(
            List<(int Lane, ColumnMappingSettings Settings)> existing,
            Dictionary<int, OaxCheckedCondition> changed,
            HashSet<int> removed,
            List<OaxCheckedCondition> added)
        {
            var survivors = new List<OaxTargetCondition>();
            // Every position in one call refers to the numbering before this edit. Removing
            // position 1 does not shift what 'change' means by position 2 within the same call.
            for (var position = 0; position < existing.Count; position++)
            {
                // A position named in both 'remove' and 'change' is removed, and its checked
                // change is dropped.
                if (removed.Contains(position))
                    continue;
                var (lane, settings) = existing[position];
                if (changed.TryGetValue(position, out var replacement))
                {
                    survivors.Add(new OaxTargetCondition
                    {
                        Lane = lane,
                        Checked = replacement,
                        Position = position,
                    });
                }
                else
                {
                    survivors.Add(new OaxTargetCondition
                    {
                        Lane = lane,
                        Existing = settings,
                        Position = position,
                    });
                }
            }

            foreach (var condition in added)
                survivors.Add(new OaxTargetCondition { Lane = condition.Lane, Checked = condition });

            // Lanes are renumbered densely in their original order, so no empty row can survive.
            // For example, surviving lanes {0, 2, 3} become {0, 1, 2}, and an added condition that
            // names an existing lane joins that row.
            var oldLanes = survivors.Select(entry => entry.Lane).Distinct().OrderBy(lane => lane).ToList();
            var newIndex = new Dictionary<int, int>();
            for (var i = 0; i < oldLanes.Count; i++)
                newIndex[oldLanes[i]] = i;

            foreach (var entry in survivors)
            {
                Target.Add(new OaxTargetCondition
                {
                    Lane = newIndex[entry.Lane],
                    Existing = entry.Existing,
                    Checked = entry.Checked,
                    Position = entry.Position,
                });
            }

            // The rows that existed before and are left with nothing.
            var existingLaneCount = existing.Select(entry => entry.Lane).Distinct().Count();
            // Math.Max keeps the count at zero when 'add' opens more rows than the edit empties.
            // For example, one existing row plus additions to lanes 1 and 2 gives 1 - 3, which is
            // reported as 0.
            RowsDropped = Math.Max(0, existingLaneCount - oldLanes.Count);
        }

        /// <summary>
        /// 'add' goes through the exact same per-condition checks as 'conditions' in
        /// <see cref="Run"/>; the conditions are only returned when all of them checked out.
        /// </summary>
        private List<OaxCheckedCondition> ResolveAdditions(OaxProjectAccess access, AppNodeHandler subject,
            Dictionary<string, string> columnTypes, IReadOnlyList<OaxToolArguments> add)
        {
            var checkedConditions = new List<OaxCheckedCondition>();
            var lanesUsedByAdd = new HashSet<int>();
            var complaintsBefore = Complaints.Count;
            var index = 0;
            foreach (var fields in add)
            {
                var where = $"add[{index}]";
                index++;
                try
                {
                    CheckCondition(access, subject, where, fields, columnTypes, lanesUsedByAdd);
                }
                catch (OaxArgumentException ex)
                {
                    Complain(ex.Message);
                }
            }

            // The taken conditions are all-or-nothing: a single new complaint raised while
            // checking 'add' (an option complaint included, which does not by itself stop
            // CheckCondition from accepting) leaves the returned list empty.
            if (Complaints.Count == complaintsBefore)
                checkedConditions.AddRange(Accepted);
            // CheckCondition appends to Accepted, so it serves here only as scratch space and is
            // emptied again. After RunEdits the result is in Target, never in Accepted.
            Accepted.Clear();
            return checkedConditions;
        }

        /// <summary>
        /// Lanes must be exactly <c>0..n</c>, with no gaps - an empty lane would switch the whole
        /// filter off, so it is a complaint here.
        /// </summary>
        private void CheckLanes(HashSet<int> lanes)
        {
            // A call with no conditions has no rows to leave a gap between.
            if (lanes.Count == 0)
                return;

            var highest = lanes.Max();
            var missing = new List<int>();
            // For example, lanes {0, 2} give 'Row 1 would be empty'.
            for (var lane = 0; lane <= highest; lane++)
            {
                if (!lanes.Contains(lane))
                    missing.Add(lane);
            }
            if (missing.Count == 0)
                return;

            Complain("Row " + string.Join(", ", missing) + " would be empty - rows are numbered without gaps, " +
                     $"starting at 0, and this call names row {highest}. An empty row would switch the " +
                     "whole filter off, because rows are combined with OR.");
        }

        /// <summary>
        /// The comparison options of a text condition; null for each one that was not given.
        /// </summary>
        private (bool? CaseSensitive, bool? TrimText) CheckOptions(string where, OaxToolArguments fields,
            string columnDataType, OaxFilterValueKind kind)
        {
            if (!fields.Has("options"))
                return (null, null);

            var options = fields.GetString("options", MaxNameLength, required: false);
            // A non-text column rejects 'options' even when the string names no option.
            if (!string.Equals(FilterCriteriaCatalogue.FamilyOf(columnDataType), "text", StringComparison.Ordinal))
            {
                Complain($"{where}: comparison options exist only for text columns, and " +
                         $"'{columnDataType}' is not one.");
                return (null, null);
            }

            bool? caseSensitive = null;
            bool? trimText = null;
            // Options arrive as one comma-separated string such as 'caseSensitive, trimText'.
            // Pieces are trimmed and empty ones dropped, so an empty string sets nothing and
            // raises no complaint.
            foreach (var piece in (options ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                if (string.Equals(piece, "caseSensitive", StringComparison.Ordinal))
                {
                    // caseSensitive only applies where the value is compared as the column's own
                    // text; trimText is taken for any criterion on a text column.
                    if (kind != OaxFilterValueKind.ColumnValue)
                        Complain($"{where}: 'caseSensitive' has nothing to act on here - this criterion does " +
                                 "not compare text.");
                    else
                        caseSensitive = true;
                }
                else if (string.Equals(piece, "trimText", StringComparison.Ordinal))
                    trimText = true;
                else
                    Complain($"{where}: '{piece}' is not a comparison option. These are: " +
                             string.Join(", ", TextOptions) + ".");
            }
            return (caseSensitive, trimText);
        }

        /// <summary>
        /// Reads the value a <see cref="OaxFilterValueKind.ColumnValue"/> or
        /// <see cref="OaxFilterValueKind.Number"/> condition is compared with, requiring the JSON
        /// type that fits the column: whole and real numbers as numbers, dates and times as text,
        /// true or false for Bool.
        /// </summary>
        private bool TryReadValue(string where, OaxToolArguments fields, string columnDataType, string criteria,
            OaxFilterValueKind kind, out object value)
        {
            value = null;

            if (kind == OaxFilterValueKind.Number)
            {
                // The range is worked out first so the message for a wrong JSON type can already
                // state it.
                var (min, max) = NumberRangeFor(columnDataType, criteria);
                if (fields.KindOf("value") != JsonValueKind.Number)
                {
                    Complain($"{where}: '{criteria}' compares against a whole number between {min} and {max}; " +
                             "send it as a number, not as text.");
                    return false;
                }
                var number = fields.GetDecimal("value", decimal.MinValue, decimal.MaxValue);
                // Whole values are accepted, so 3.0 passes while 2.5 fails. The range check then
                // keeps the cast to int within bounds.
                if (number != decimal.Truncate(number))
                {
                    Complain($"{where}: '{criteria}' compares against a whole number; " +
                             $"{number.ToString(System.Globalization.CultureInfo.InvariantCulture)} has decimal places.");
                    return false;
                }
                // Outside date columns the lower bound is 0, so negative numbers are always
                // rejected.
                if (number < min || number > max)
                {
                    Complain($"{where}: '{criteria}' takes a number between {min} and {max}, and the " +
                             $"call sends {number.ToString(System.Globalization.CultureInfo.InvariantCulture)}.");
                    return false;
                }
                value = (int) number;
                return true;
            }

            switch (columnDataType)
            {
                case "Text":
                case "Guid":
                    if (fields.KindOf("value") != JsonValueKind.String)
                    {
                        Complain($"{where}: a {columnDataType} column is compared against text; send " +
                                 "'value' as a string.");
                        return false;
                    }
                    // Text values may run up to MaxValueLength, far longer than names.
                    var text = fields.GetString("value", MaxValueLength);
                    value = text;
                    // The marker check runs on the value exactly as it will be written.
                    var markerFound = OaxRedactor.FindMaskMarker(text);
                    if (markerFound != null)
                    {
                        Complain($"{where}: 'value' contains '{markerFound}', the marker the reading tools put " +
                                 "in place of what they may not hand out. Writing it would compare " +
                                 "against the marker instead of the real value. Ask the user to enter " +
                                 "that value themselves in the filter dialog.");
                        return false;
                    }
                    return true;

                case "WholeNumber":
                case "RealNumber":
                    if (fields.KindOf("value") != JsonValueKind.Number)
                    {
                        Complain($"{where}: a {columnDataType} column is compared against a number; send " +
                                 "'value' as a number, not as text.");
                        return false;
                    }
                    var number = fields.GetDecimal("value", decimal.MinValue, decimal.MaxValue);
                    if (string.Equals(columnDataType, "WholeNumber", StringComparison.Ordinal))
                    {
                        if (number != decimal.Truncate(number))
                        {
                            Complain($"{where}: a WholeNumber column takes whole numbers only; " +
                                     $"{number.ToString(System.Globalization.CultureInfo.InvariantCulture)} has decimal places.");
                            return false;
                        }
                        value = fields.GetLong("value");
                        return true;
                    }
                    // RealNumber values stay decimal, so they are never rounded through double.
                    value = number;
                    return true;

                case "Date":
                case "Time":
                    if (fields.KindOf("value") != JsonValueKind.String)
                    {
                        Complain($"{where}: a {columnDataType} column is compared against a " +
                                 $"{(columnDataType == "Date" ? "date" : "time")} written as text.");
                        return false;
                    }
                    // Date and time text is limited to MaxNameLength, not MaxValueLength.
                    return TryReadMoment(where, fields.GetString("value", MaxNameLength), columnDataType, out value);

                case "Bool":
                    if (fields.KindOf("value") is not (JsonValueKind.True or JsonValueKind.False))
                    {
                        Complain($"{where}: a Bool column takes true or false.");
                        return false;
                    }
                    value = fields.GetBool("value");
                    return true;

                default:
                    Complain($"{where}: values for a {columnDataType} column cannot be checked here.");
                    return false;
            }
        }

        /// <summary>
        /// Reads a date or a time in one of the fixed invariant spellings. A time given without a
        /// date keeps only its clock part, dated onto the day after <see cref="DateTime.MinValue"/>.
        /// </summary>
        private bool TryReadMoment(string where, string text, string columnDataType, out object value)
        {
            value = null;
            // Parsing is exact and invariant, so local spellings and other separators are
            // rejected.
            var formats = string.Equals(columnDataType, "Time", StringComparison.Ordinal)
                ? new[] { "HH:mm:ss", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd" }
                : new[] { "yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss" };
            foreach (var format in formats)
            {
                if (DateTime.TryParseExact(text, format, System.Globalization.CultureInfo.InvariantCulture,
                        System.Globalization.DateTimeStyles.None, out var parsed))
                {
                    // Only the bare clock spelling is moved onto that fixed day. A full date and
                    // time on a Time column keeps its date as written, and a Date column keeps any
                    // time given.
                    value = string.Equals(format, "HH:mm:ss", StringComparison.Ordinal)
                        ? DateTime.MinValue.AddDays(1).Add(parsed.TimeOfDay)
                        : parsed;
                    return true;
                }
            }

            Complain($"{where}: '{text}' is not a {(columnDataType == "Date" ? "date" : "time")} in a " +
                     $"spelling this takes - {string.Join(" or ", formats)}, the same ones " +
                     "oax_get_project_node reports.");
            return false;
        }

        /// <summary>
        /// The checked target of a linked condition: a result or a parameter of a step that
        /// stands above this one in the tree, holding the kind of value the criterion compares
        /// against.
        /// </summary>
        private OaxAssignedItem CheckReference(OaxProjectAccess access, AppNodeHandler subject, string where,
            OaxToolArguments fields, string columnDataType, OaxFilterValueKind kind)
        {
            // fromNode is required even when only fromResult or fromParameter was sent.
            var nodeId = fields.GetString("fromNode", MaxNameLength, required: true);

            var hasResult = fields.Has("fromResult");
            var hasParameter = fields.Has("fromParameter");
            if (hasResult && hasParameter)
            {
                Complain($"{where}: name either a result or a parameter of that node, not both.");
                return null;
            }
            // With both names ruled out above, the required read of the chosen name covers the
            // case where neither was sent.
            var itemName = fields.GetString(hasResult ? "fromResult" : "fromParameter",
                MaxNameLength, required: true);

            BaseNodeHandler candidate;
            AppNodeHandler target;
            try
            {
                candidate = OaxProjectTreeBuilder.ResolveNodeHandler(access, nodeId);
            }
            catch (OaxArgumentException ex)
            {
                Complain($"{where} points at a node that cannot be found: {ex.Message}");
                return null;
            }
            target = candidate as AppNodeHandler;
            if (target?.App == null)
            {
                Complain($"{where} points at something that is not a step, so it has neither results nor " +
                         "parameters to compare against.");
                return null;
            }

            // This is checked before the tree order, so a link to itself gets its own message and
            // not the generic 'not above' one.
            if (ReferenceEquals(target, subject))
            {
                Complain($"{where} points at this very node. A step cannot use its own output.");
                return null;
            }

            if (!OaxProjectTreeBuilder.PrecedesInTree(access, target, subject))
            {
                Complain($"{where} points at a node that does not stand ABOVE this one in the tree. A " +
                         "step may only use what runs before it - move the step, or link to one " +
                         "further up.");
                return null;
            }

            // The type is worked out only after the target node is known to be usable, so node
            // problems are reported first.
            var expected = ExpectedReferenceType(columnDataType, kind);
            if (expected == null)
            {
                Complain($"{where}: a condition on a {columnDataType} column cannot compare against " +
                         "another node.");
                return null;
            }

            return hasResult
                ? CheckResultTarget(where, target, itemName, expected)
                : CheckParameterTarget(where, target, itemName, expected);
        }

        private OaxAssignedItem CheckResultTarget(string where, AppNodeHandler target, string itemName,
            Type expected)
        {
            var result = ParameterAssignmentCheck.SafeProperty(target.App, itemName);
            if (result == null)
            {
                // A missing result on a step with no results at all means it has not run, rather
                // than that the name is wrong.
                if (!ParameterAssignmentCheck.HasAnyProperty(target.App))
                {
                    Complain($"{where} points at a step that has not run yet, so it has no results " +
                             "to compare against. Ask the user to run that step, then read its results " +
                             "with oax_get_project_node.");
                    return null;
                }
                Complain($"{where} names a result that node does not have. Read its result names from " +
                         "oax_get_project_node.");
                return null;
            }

            // The result's exact data type has to be the one the criterion compares against.
            if (result.GetType() != expected)
            {
                Complain($"{where} does not fit: this condition compares against {ReadableType(expected)}, " +
                         $"and that result holds something else.");
                return null;
            }

            return new OaxAssignedItem(null, null, target.LocalID, itemName) { ToResult = true };
        }

        private OaxAssignedItem CheckParameterTarget(string where, AppNodeHandler target, string itemName,
            Type expected)
        {
            var signature = ParameterAssignmentCheck.FindSignature(target.App, itemName);
            if (signature == null)
            {
                Complain($"{where} names a parameter that node does not have. Read its parameter names " +
                         "from oax_get_project_node.");
                return null;
            }
            // The password check matches the exact signature type only.
            if (signature.IsSensible ||
                signature.GetType() == typeof(PasswordParameterSignature))
            {
                Complain($"{where} points at a parameter that is confidential or a password. Those are " +
                         "not linked to from here.");
                return null;
            }
            // See CheckResultTarget.
            if (signature.DataObjectType != expected)
            {
                Complain($"{where} does not fit: this condition compares against {ReadableType(expected)}, " +
                         $"and that parameter holds something else.");
                return null;
            }

            return new OaxAssignedItem(null, null, target.LocalID, itemName) { ToResult = false };
        }

        /// <summary>
        /// The node-reference type this criterion actually compares against - null for
        /// <see cref="OaxFilterValueKind.None"/>, which takes no reference at all.
        /// </summary>
        private static Type ExpectedReferenceType(string columnDataType, OaxFilterValueKind kind)
        {
            if (kind == OaxFilterValueKind.None)
                return null;
            if (kind == OaxFilterValueKind.Number)
                return typeof(NumberDataObject);
            // A Reference criterion always compares against a yes/no value, whatever the column
            // type.
            if (kind == OaxFilterValueKind.Reference)
                return typeof(BoolDataObject);
            // Guid columns compare against text, like Text columns.
            return columnDataType switch
            {
                "Text" => typeof(TextDataObject),
                "Guid" => typeof(TextDataObject),
                "WholeNumber" => typeof(NumberDataObject),
                "RealNumber" => typeof(NumberDataObject),
                "Date" => typeof(DateDataObject),
                "Time" => typeof(TimeDataObject),
                "Bool" => typeof(BoolDataObject),
                _ => null,
            };
        }

        /// <summary>
        /// The whole-number range a number criterion takes: 0..6 for a weekday, 1..31 for any
        /// other number on a date column, and 0 up to <see cref="int.MaxValue"/> otherwise.
        /// </summary>
        private static (int Min, int Max) NumberRangeFor(string columnDataType, string criteria)
        {
            if (string.Equals(columnDataType, "Date", StringComparison.Ordinal))
            {
                // Only the weekday criterion takes 0..6; every other number criterion on a Date
                // column takes 1..31.
                if (string.Equals(criteria, "DayOfWeek", StringComparison.Ordinal))
                    return (0, 6);
                return (1, 31);
            }
            return (0, int.MaxValue);
        }

        /// <summary>
        /// Whether the parameter's allowed column types take a column of this type name.
        /// </summary>
        internal static bool AllowedByParameter(
            ColumnMappingParameterSignature.AllowedColumnTypes allowed, string columnDataType) =>
            allowed switch
            {
                ColumnMappingParameterSignature.AllowedColumnTypes.All => true,
                ColumnMappingParameterSignature.AllowedColumnTypes.StringOnly => columnDataType == "Text",
                ColumnMappingParameterSignature.AllowedColumnTypes.NumberOnly =>
                    columnDataType is "WholeNumber" or "RealNumber",
                ColumnMappingParameterSignature.AllowedColumnTypes.DateOnly => columnDataType == "Date",
                ColumnMappingParameterSignature.AllowedColumnTypes.TimeOnly => columnDataType == "Time",
                ColumnMappingParameterSignature.AllowedColumnTypes.GuidOnly => columnDataType == "Guid",
                ColumnMappingParameterSignature.AllowedColumnTypes.OnOff => columnDataType == "Bool",
                _ => false,
            };

        private static string ReadableType(Type dataObjectType)
        {
            if (dataObjectType == typeof(TextDataObject))
                return "text";
            if (dataObjectType == typeof(NumberDataObject))
                return "a number";
            if (dataObjectType == typeof(DateDataObject))
                return "a date";
            if (dataObjectType == typeof(TimeDataObject))
                return "a time";
            if (dataObjectType == typeof(BoolDataObject))
                return "yes or no";
            // Unlisted types fall back to the CLR type name.
            return dataObjectType.Name;
        }

        private void Complain(string what)
        {
            // Past MaxReportedComplaints the complaints are only counted, so SuppressedComplaints
            // tells how many more there were.
            if (_complaints.Count >= MaxReportedComplaints)
            {
                _suppressed++;
                return;
            }
            // Line breaks become spaces so that each complaint stays a single line in the report;
            // a null message becomes an empty one.
            _complaints.Add(what?.Replace('\r', ' ').Replace('\n', ' ') ?? string.Empty);
        }

        public IReadOnlyList<string> Complaints => _complaints;
        public int SuppressedComplaints => _suppressed;
    }
}
