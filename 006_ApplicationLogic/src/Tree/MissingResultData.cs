/*
 * Diagnoses failures caused by vanished result files. When a step's exception chain holds a file-
 * or directory-not-found error, TryDiagnose follows the step's parameter references back to
 * producing steps whose table results have lost data. It recurses up to 64 levels, flags each
 * producer as DataMissing, and builds an indented tree of the project numbering them from the most
 * distant producer. The tree is logged and placed in a ResultDataMissingException, and any failure
 * during diagnosis is logged and yields null. MarkDataMissing for a table name flags every step
 * holding a reference to that table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using ApplicationLogic.DataObjects;
using ApplicationLogic.Exceptions;
using ApplicationLogic.ParameterSignatures;
using ApplicationLogic.Assignments;
using NLog;


namespace ApplicationLogic.Tree
{
    public static class MissingResultData
    {
        private static readonly Logger _Logger = LogManager.GetLogger("Apps");

        /// <summary>
        /// Caps recursion in Collect; producers more than 64 hops away are not reported.
        /// </summary>
        private const int MaxDepth = 64;
        private const string Indent = "    ";

        /// <summary>
        /// Walks the InnerException chain, so a not-found error wrapped in other exceptions still
        /// counts; a null exception returns false.
        /// </summary>
        public static bool IsMissingFile(Exception exception)
        {
            for (Exception ex = exception; ex != null; ex = ex.InnerException)
            {
                if (ex is System.IO.FileNotFoundException || ex is System.IO.DirectoryNotFoundException)
                {
                    return true;
                }
            }

            return false;
        }

        public static ResultDataMissingException TryDiagnose(AppNodeHandler node, Exception exception)
        {
            try
            {
                if (node?.Project?.Database == null || !IsMissingFile(exception))
                {
                    return null;
                }

                // Keyed by LocalID; Depth is the hop count from the failing step.
                Dictionary<string, (int Depth, AppNodeHandler Node)> affected = new();
                Collect(node, 1, affected);

                if (affected.Count == 0)
                {
                    return null;
                }

                foreach (var entry in affected.Values)
                {
                    MarkDataMissing(entry.Node);
                }

                // The failing step is added at depth 0 after the marking loop, so it is listed in
                // the tree and numbering but not flagged by that loop.
                affected[node.LocalID] = (0, node);

                // Numbers steps by descending depth, so the farthest producer gets 1 and the
                // failing step gets the highest number. Example: A fails and reads B (depth 1),
                // and B reads C (depth 2), so C=1, B=2, A=3.
                Dictionary<string, int> order = affected.Values
                    .OrderByDescending(entry => entry.Depth)
                    .Select((entry, index) => (entry.Node.LocalID, index + 1))
                    .ToDictionary(entry => entry.LocalID, entry => entry.Item2);

                string tree = BuildTreeText(node.Project, affected.Values.Select(entry => entry.Node), order);

                _Logger.Warn($"Step '{node.DisplayName}' failed on missing result data ({exception.Message}). " +
                    $"Steps whose table results have lost their data:{Environment.NewLine}{tree}");

                string note = string.Format(Application.LanguageHandler.AllText.Messages.Errors.T1_ResultDataMissing, node.DisplayName);
                string detail = Application.LanguageHandler.AllText.Messages.Errors.T_ResultDataMissingChain + Environment.NewLine +
                    Environment.NewLine + tree;

                // The note is a localized template filled with the step name, the detail holds the
                // chain text and tree, and the original exception is kept as inner.
                return new ResultDataMissingException(note, detail, exception);
            }
            catch (Exception ex)
            {
                // Any failure while diagnosing is logged and reported as null, the same as finding
                // nothing.
                _Logger.Warn(ex, "Could not work out which steps have lost their result data.");

                return null;
            }
        }

        /// <summary>
        /// Flags each app node whose results include a table reference with exactly this name,
        /// iterating over a copied list of the nodes. Blank names or a missing project do nothing,
        /// and failures are logged rather than thrown.
        /// </summary>
        public static void MarkDataMissing(Project project, string tableName)
        {
            try
            {
                if (project?.AppNodes == null || string.IsNullOrWhiteSpace(tableName))
                {
                    return;
                }

                List<AppNodeHandler> appNodes = [.. project.AppNodes.Values];

                foreach (AppNodeHandler node in appNodes)
                {
                    bool holdsReference = (node.App?.Results ?? [])
                        .OfType<ApplicationLogic.DataObjects.Results.TableReferenceResult>()
                        .Any(result => result.TableName == tableName);

                    if (holdsReference)
                    {
                        MarkDataMissing(node);
                    }
                }
            }
            catch (Exception ex)
            {
                _Logger.Warn(ex, "Could not mark the step whose table '{0}' has lost its data.", tableName);
            }
        }

        /// <summary>
        /// Returns early for a step that is already flagged, so totals are announced upward only
        /// once per step.
        /// </summary>
        private static void MarkDataMissing(AppNodeHandler node)
        {
            if (node.App == null || node.App.DataMissing)
            {
                return;
            }

            node.App.DataMissing = true;

            node.NotifyTotalsChangedUpwards();
        }

        /// <summary>
        /// Depth-first walk from a consumer to its producers. A producer is entered only if it has
        /// lost data for the referenced item, and is entered again only when reached at a greater
        /// depth, so a producer shared by two paths keeps its longest depth. Reference cycles keep
        /// deepening until MaxDepth ends them.
        /// </summary>
        private static void Collect(AppNodeHandler consumer, int depth, Dictionary<string, (int Depth, AppNodeHandler Node)> affected)
        {
            if (depth > MaxDepth || consumer?.App?.ParameterSignatures == null)
            {
                return;
            }

            foreach (AppNodeReference reference in ReferencesOf(consumer))
            {
                AppNodeHandler producer = consumer.Project.GetAppNode(reference.NodeID);

                // An ItemReference narrows the check to the named result; other references check
                // all table results of the producer.
                if (producer?.App == null || !HasLostTableData(producer, (reference as ItemReference)?.ItemID))
                {
                    continue;
                }

                if (!affected.TryGetValue(producer.LocalID, out (int Depth, AppNodeHandler Node) seen) || seen.Depth < depth)
                {
                    affected[producer.LocalID] = (depth, producer);

                    Collect(producer, depth + 1, affected);
                }
            }
        }

        /// <summary>
        /// Gathers non-null references from two assignment kinds: direct reference assignments and
        /// assignments whose data object is a property reference. It iterates copies of both
        /// collections.
        /// </summary>
        private static List<AppNodeReference> ReferencesOf(AppNodeHandler node)
        {
            List<AppNodeReference> references = [];

            foreach (BaseParameterSignature signature in node.App.ParameterSignatures.ToList())
            {
                if (signature?.Assignments == null)
                {
                    continue;
                }

                foreach (BaseAssignment assignment in signature.Assignments.ToList())
                {
                    AppNodeReference reference = assignment switch
                    {
                        ReferenceAssignment referenceAssignment => referenceAssignment.Reference,
                        BaseAssignment a when a.DataObject is PropertyReferenceDataObject propertyReference => propertyReference.Reference,
                        _ => null
                    };

                    if (reference != null && !reference.IsNullReference)
                    {
                        references.Add(reference);
                    }
                }
            }

            return references;
        }

        /// <summary>
        /// Data counts as lost when the table is gone from the database, or when it reports rows
        /// but no data files. Example: 10 rows and no files means lost, while 0 rows and no files
        /// does not. Blank table names are skipped, and a null itemName checks every table result.
        /// </summary>
        private static bool HasLostTableData(AppNodeHandler node, string itemName)
        {
            DatabaseWrapper.DatabaseWrapper database = node.Project.Database;

            foreach (ApplicationLogic.DataObjects.Results.TableReferenceResult result in (node.App.Results ?? [])
                .OfType<ApplicationLogic.DataObjects.Results.TableReferenceResult>().ToList())
            {
                if (itemName != null && result.Name != itemName)
                {
                    continue;
                }

                string tableName = result.TableName;

                if (string.IsNullOrWhiteSpace(tableName))
                {
                    continue;
                }

                if (!database.TableExists(tableName))
                {
                    return true;
                }

                DatabaseWrapper.Table table = database.GetTable(tableName);

                if (table.GetRowCount() > 0 && !table.HasDataFiles())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// shown holds each affected node plus all its ancestors, so printing from RootNode follows
        /// only paths that lead to affected steps.
        /// </summary>
        private static string BuildTreeText(Project project, IEnumerable<AppNodeHandler> affected, Dictionary<string, int> order)
        {
            HashSet<BaseNodeHandler> shown = [];

            foreach (AppNodeHandler node in affected)
            {
                for (BaseNodeHandler current = node; current != null; current = current.ParentHandler)
                {
                    shown.Add(current);
                }
            }

            StringBuilder tree = new();

            AppendNode(project.RootNode, 0, shown, order, tree);

            // TrimEnd drops the newline after the last node.
            return tree.ToString().TrimEnd();
        }

        /// <summary>
        /// Nodes outside shown are pruned together with their subtrees. Numbered app nodes print as
        /// "(n) name" plus a frozen note when frozen, and other nodes print their plain name. Each
        /// level is indented by four spaces.
        /// </summary>
        private static void AppendNode(BaseNodeHandler node, int level, HashSet<BaseNodeHandler> shown, Dictionary<string, int> order, StringBuilder text)
        {
            if (node == null || !shown.Contains(node))
            {
                return;
            }

            text.Append(string.Concat(Enumerable.Repeat(Indent, level)));

            if (node is AppNodeHandler appNode && order.TryGetValue(appNode.LocalID, out int number))
            {
                text.Append($"({number}) {appNode.DisplayName}");

                if (appNode.App.IsFrozen)
                {
                    text.Append($" ({Application.LanguageHandler.AllText.Messages.Errors.T_ResultDataMissingFrozen})");
                }
            }
            else
            {
                text.Append(node.DisplayName);
            }

            text.AppendLine();

            foreach (BaseNodeHandler child in (node.Children ?? []).ToList())
            {
                AppendNode(child, level + 1, shown, order, text);
            }
        }
    }
}
