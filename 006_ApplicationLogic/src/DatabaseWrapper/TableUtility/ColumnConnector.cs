using System;
using DBHandling = Database;

namespace ApplicationLogic.DatabaseWrapper.TableUtility
{
    /// <summary>
    /// Reads several columns of a table in lockstep, one row (an object per column) at a time.
    /// Wraps the database's multi-column row reader.
    /// </summary>
    public class ColumnConnector : IDisposable
    {
        internal DBHandling.ColumnConnector _Connector;

        internal ColumnConnector(DBHandling.ColumnConnector connector)
        {
            _Connector = connector;
        }

        public int Count()
        {
            return _Connector.Count();
        }

        public void StartReading()
        {
            _Connector.StartReading();
        }

        /// <summary>The next row, or null after the last one.</summary>
        public object[] GetNextRow()
        {
            return _Connector.GetNextRow();
        }

        public void FinishReading()
        {
            _Connector.FinishReading();
        }

        public void Dispose()
        {
            FinishReading();
        }
    }
}
