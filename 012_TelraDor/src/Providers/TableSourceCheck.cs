using System;
using ApplicationLogic.DataObjects;
using ApplicationLogic.Tree;

namespace TelraDor.Providers
{
    /// <summary>
    /// What has to be true about a node before it can be named as the TABLE a step
    /// reads from: it must be a step above the subject whose result, after RUNNING,
    /// is a table that exists.
    /// </summary>
    internal static class TableSourceCheck
    {
        /// <summary>
        /// The table behind a node, exactly as the program reports it.
        /// </summary>
        /// <returns>The resolved table, or null with the reason passed to <paramref name="complain"/>.</returns>
        internal static OaxTableSource? Resolve(
            OaxProjectAccess access,
            AppNodeHandler subject,
            string parameterName,
            string nodeId,
            string resultName,
            Action<string> complain)
        {
            // Checked up front because every failure below reports only through this callback and
            // then returns null.
            ArgumentNullException.ThrowIfNull(complain);

            BaseNodeHandler named;
            // Only an unresolvable id is turned into a complaint. Any other exception from
            // resolving propagates to the caller.
            try
            {
                named = OaxProjectTreeBuilder.ResolveNodeHandler(access, nodeId);
            }
            catch (OaxArgumentException ex)
            {
                complain($"The source named for '{parameterName}' cannot be found: {ex.Message}");
                return null;
            }

            // A step handler without an App is treated the same as a node that is not a step.
            if (named is not AppNodeHandler source || source.App is null)
            {
                complain($"The source named for '{parameterName}' is not a step, so it has no results a column mapping could read.");
                return null;
            }

            // Tested before the order check so that naming the subject itself gets its own message
            // rather than the "not above" one.
            if (ReferenceEquals(source, subject))
            {
                complain($"The source named for '{parameterName}' is this very node. A step cannot read its own output.");
                return null;
            }

            if (!OaxProjectTreeBuilder.PrecedesInTree(access, source, subject))
            {
                complain($"The source named for '{parameterName}' does not stand ABOVE this node in the tree. A step may only read what runs before it - name a node further up, or move the step.");
                return null;
            }

            var result = ParameterAssignmentCheck.SafeProperty(source.App, resultName);
            if (result is null)
            {
                // No result under that name has two causes: a node with no results at all has not
                // run, while one that has results was given a wrong name.
                complain(ParameterAssignmentCheck.HasAnyProperty(source.App)
                    ? $"The source named for '{parameterName}' names a result that node does not have. Read its result names from oax_get_project_node."
                    : $"The source named for '{parameterName}' points at a step that has not run yet, so it has no results to read. Ask the user to run that step, then read what came out of it with oax_get_project_node and name one of those results.");
                return null;
            }

            if (result is not TableReferenceDataObject table)
            {
                complain($"The source named for '{parameterName}' is not a table result, so it has no columns. Name a result that oax_get_project_node reports as a table.");
                return null;
            }

            var tableName = SafeTableName(table);
            // A table result without a table name is the state before the step has run. A
            // TableName getter that throws lands here as well.
            if (string.IsNullOrEmpty(tableName))
            {
                complain($"The source named for '{parameterName}' is a table result whose table does not exist yet. That is the normal state before the step has run - ask the user to run it first.");
                return null;
            }

            return new OaxTableSource(source.LocalID, resultName, tableName);
        }

        /// <summary>The program's own name for the table - null when there is none.</summary>
        private static string? SafeTableName(TableReferenceDataObject table)
        {
            try
            {
                return table.TableName;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
