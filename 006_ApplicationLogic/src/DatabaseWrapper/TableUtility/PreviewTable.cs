using System.Collections.Generic;

namespace ApplicationLogic.DatabaseWrapper.TableUtility
{
    /// <summary>
    /// A few rows of a source shown before it is imported: what an import script's PreLoad
    /// returns. Column names and rows as the script fills them.
    /// </summary>
    public class PreviewTable
    {
        public List<string> ColumnNames { get; } = new List<string>();
        public List<object[]> Rows { get; } = new List<object[]>();

        public PreviewTable()
        {
        }

        public PreviewTable(IEnumerable<string> columnNames)
        {
            ColumnNames.AddRange(columnNames);
        }

        public void AddRow(params object[] values)
        {
            Rows.Add(values);
        }
    }
}
