/*
 * Records go through InsertRecord into a buffer while _Columns is null. When the buffer reaches
 * the detection depth, or at Finish if it never does, CreateColumnsAndFlush picks one wrapper type
 * per column from the buffered values, then creates and opens each column on the table and writes
 * out the buffer. From then on each record goes straight to Write, which converts every value to
 * its column's type. SetHeader works only before the columns exist, and inserts after Finish
 * throw.
 */
using ApplicationLogic.DatabaseWrapper.Columns;
using ApplicationLogic.Exceptions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ApplicationLogic.DatabaseWrapper.TableUtility
{
    /// <summary>
    /// Fills a table from records whose column types are not known up front. The first
    /// detectionDepth records are held back; from them each column's type is chosen (long,
    /// decimal, bool, guid, time, date, else text), the columns are created and every record is
    /// written. Text records are parsed with the given culture; with emptyAsNull an empty text is
    /// stored as null instead of making its column a text column. Finish (or Dispose) ends the
    /// writing; a table with fewer records than detectionDepth is detected at that point.
    /// </summary>
    public class DynamicTableInserter : IDisposable
    {
        private readonly Table _Table;
        /// <summary>
        /// When true, types are found by parsing each value's text form with _Culture; when false,
        /// by the values' runtime types.
        /// </summary>
        private readonly bool _TextRecords;
        private readonly CultureInfo _Culture;
        private readonly bool _EmptyAsNull;
        private readonly int _DetectionDepth;
        /// <summary>
        /// Holds the held-back records until detection, then is emptied.
        /// </summary>
        private readonly List<object[]> _Buffer = new List<object[]>();
        private List<string> _Header;
        /// <summary>
        /// Stays null until detection; InsertRecord and Finish use this to tell that records are
        /// still being buffered.
        /// </summary>
        private List<BaseColumn> _Columns;
        /// <summary>
        /// Parallel to _Columns: entry i is the wrapper type of column i and decides how Convert
        /// treats its values.
        /// </summary>
        private List<Type> _ColumnTypes;
        private bool _Finished;

        public DynamicTableInserter(Table table, bool textRecords, CultureInfo cultInf, bool emptyAsNull = false, int detectionDepth = 100)
        {
            _Table = table;
            _TextRecords = textRecords;
            _Culture = cultInf ?? CultureInfo.CurrentCulture;
            _EmptyAsNull = emptyAsNull;
            // A depth of 0 or below is raised to 1, so the first record alone then decides the
            // types and triggers detection.
            _DetectionDepth = Math.Max(1, detectionDepth);
        }

        /// <summary>Records written so far (held-back records included).</summary>
        public int RecordCount { get; private set; }

        /// <summary>The column wrapper types chosen, null before the detection.</summary>
        public List<Type> GetDetectedTypes() => _ColumnTypes?.ToList();

        public void SetHeader(params string[] header) => SetHeader(header.ToList());

        public void SetHeader(List<string> header)
        {
            if (_Columns != null)
            {
                throw new InvalidOperationException("The header can't change after the columns were created.");
            }
            // The header is copied, so later changes to the caller's list don't rename the
            // columns.
            _Header = header.ToList();
        }

        public void InsertRecord(params object[] record)
        {
            if (_Finished)
            {
                throw new InvalidOperationException("The inserter is finished.");
            }
            // Held-back records are counted here too, before they are written.
            RecordCount++;
            if (_Columns == null)
            {
                _Buffer.Add(record);
                // With the default depth of 100, the 100th record triggers detection over exactly
                // those 100 records.
                if (_Buffer.Count >= _DetectionDepth)
                {
                    CreateColumnsAndFlush();
                }
            }
            else
            {
                Write(record);
            }
        }

        /// <summary>
        /// The string and list overloads copy into a new object array before buffering.
        /// </summary>
        public void InsertRecord(string[] record) => InsertRecord(record.Cast<object>().ToArray());

        public void InsertRecord(List<object> record) => InsertRecord(record.ToArray());

        public void InsertRecord(List<string> record) => InsertRecord(record.Cast<object>().ToArray());

        public void Finish()
        {
            // Finish can be called more than once, for example by Finish and then Dispose; only
            // the first call closes the columns.
            if (_Finished)
            {
                return;
            }
            // Fewer records than the depth were inserted, so detection runs over whatever is
            // buffered. With no records and no header, no columns are created.
            if (_Columns == null)
            {
                CreateColumnsAndFlush();
            }
            foreach (BaseColumn column in _Columns)
            {
                column.FinishWriting();
            }
            _Finished = true;
        }

        public void Dispose()
        {
            Finish();
        }

        private void CreateColumnsAndFlush()
        {
            // The column count is the larger of the header length and the longest buffered record.
            // For example, 3 header names and records of up to 5 values give 5 columns, the last
            // two named Column4 and Column5.
            int columnCount = Math.Max(_Header?.Count ?? 0, _Buffer.Count == 0 ? 0 : _Buffer.Max(r => r?.Length ?? 0));
            _ColumnTypes = new List<Type>();
            _Columns = new List<BaseColumn>();
            for (int i = 0; i < columnCount; i++)
            {
                // A record shorter than i+1 counts as null for this column. DetectType copies the
                // values into a list at once, so capturing i here is fine.
                Type type = DetectType(_Buffer.Select(r => r != null && i < r.Length ? r[i] : null));
                string name = _Header != null && i < _Header.Count && !string.IsNullOrWhiteSpace(_Header[i]) ? _Header[i] : $"Column{i + 1}";
                BaseColumn column = _Table.CreateColumn(name, type);
                // Each column is opened for writing before the flush below writes into it.
                column.StartWriting();
                _ColumnTypes.Add(type);
                _Columns.Add(column);
            }
            foreach (object[] record in _Buffer)
            {
                Write(record);
            }
            _Buffer.Clear();
        }

        private void Write(object[] record)
        {
            for (int i = 0; i < _Columns.Count; i++)
            {
                // Once the columns exist, values past the column count are dropped and missing
                // ones are written as null.
                object raw = record != null && i < record.Length ? record[i] : null;
                object value;
                try
                {
                    value = Convert(raw, _ColumnTypes[i]);
                }
                catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
                {
                    // A conversion failure is wrapped in an OAException of priority 100 that names
                    // the value, the column, the type and the detection depth. Other exceptions
                    // pass through unchanged.
                    throw new OAException($"Value '{raw}' of column '{_Columns[i].GetName()}' (record {RecordCount}) does not fit the column type {_ColumnTypes[i].Name} detected over the first {_DetectionDepth} records.", 100, e);
                }
                // The cast picks WriteValue's string overload at compile time; a string passed as
                // object would use the object overload.
                if (value is string text)
                {
                    _Columns[i].WriteValue(text);
                }
                else
                {
                    _Columns[i].WriteValue(value);
                }
            }
        }

        private bool IsNull(object value)
        {
            // With emptyAsNull, whitespace-only text such as "  " also counts as null.
            return value == null || value is DBNull || (_EmptyAsNull && value is string s && string.IsNullOrWhiteSpace(s));
        }

        private Type DetectType(IEnumerable<object> values)
        {
            // Nulls don't vote; a column that is null in every held-back record becomes a text
            // column.
            List<object> present = values.Where(v => !IsNull(v)).ToList();
            if (present.Count == 0)
            {
                return typeof(TextColumn);
            }
            if (!_TextRecords)
            {
                // With typed records, one wrapper type is used as is. A mix of only long and
                // decimal kinds, for example an int 1 and a double 2.5, becomes DecimalColumn. Any
                // other mix becomes text.
                List<Type> types = present.Select(v => WrapperTypeOf(v)).Distinct().ToList();
                if (types.Count == 1)
                {
                    return types[0];
                }
                if (types.All(t => t == typeof(LongColumn) || t == typeof(DecimalColumn)))
                {
                    return typeof(DecimalColumn);
                }
                return typeof(TextColumn);
            }
            // Text checks run in a fixed order and the first one all values pass wins. With the
            // invariant culture, "1" and "2" give long, and "1" and "2.5" give decimal. "12:30"
            // matches time before date.
            List<string> texts = present.Select(v => System.Convert.ToString(v, _Culture)).ToList();
            if (texts.All(t => long.TryParse(t, NumberStyles.Integer, _Culture, out _))) { return typeof(LongColumn); }
            if (texts.All(t => decimal.TryParse(t, NumberStyles.Number, _Culture, out _))) { return typeof(DecimalColumn); }
            if (texts.All(t => bool.TryParse(t, out _))) { return typeof(BoolColumn); }
            if (texts.All(t => Guid.TryParse(t, out _))) { return typeof(GuidColumn); }
            // Requiring a ':' keeps plain numbers, which TimeSpan parsing would read as a count of
            // days, out of time columns.
            if (texts.All(t => t.Contains(':') && TimeSpan.TryParse(t, _Culture, out _))) { return typeof(TimeColumn); }
            if (texts.All(t => DateTime.TryParse(t, _Culture, DateTimeStyles.None, out _))) { return typeof(DateColumn); }
            return typeof(TextColumn);
        }

        private static Type WrapperTypeOf(object value)
        {
            switch (value)
            {
                // uint still fits in a long, but ulong can exceed it, so ulong goes to decimal.
                case long or int or short or byte or sbyte or ushort or uint: return typeof(LongColumn);
                case decimal or double or float or ulong: return typeof(DecimalColumn);
                case bool: return typeof(BoolColumn);
                case Guid: return typeof(GuidColumn);
                case TimeSpan: return typeof(TimeColumn);
                case DateTime: return typeof(DateColumn);
                default: return typeof(TextColumn);
            }
        }

        private object Convert(object value, Type columnType)
        {
            // Nulls, and blanks when emptyAsNull is set, are stored as null whatever the column
            // type.
            if (IsNull(value))
            {
                return null;
            }
            if (columnType == typeof(TextColumn))
            {
                // Text columns take the culture's formatting; for example, the double 2.5 under
                // de-DE becomes "2,5".
                return System.Convert.ToString(value, _Culture);
            }
            if (value is string text)
            {
                // Uses the same styles and culture as detection, so only records after the
                // detection window can fail here.
                if (columnType == typeof(LongColumn)) { return long.Parse(text, NumberStyles.Integer, _Culture); }
                if (columnType == typeof(DecimalColumn)) { return decimal.Parse(text, NumberStyles.Number, _Culture); }
                if (columnType == typeof(BoolColumn)) { return bool.Parse(text); }
                if (columnType == typeof(GuidColumn)) { return Guid.Parse(text); }
                // A time is stored as DateTime.MinValue plus the span; for example, "12:30"
                // becomes 12:30 on the first day of year 1.
                if (columnType == typeof(TimeColumn)) { return DateTime.MinValue.Add(TimeSpan.Parse(text, _Culture)); }
                if (columnType == typeof(DateColumn)) { return DateTime.Parse(text, _Culture, DateTimeStyles.None); }
            }
            // Convert.ToInt64 rounds to even, so a double 2.5 arriving after detection is stored
            // as 2.
            if (columnType == typeof(LongColumn)) { return System.Convert.ToInt64(value, _Culture); }
            if (columnType == typeof(DecimalColumn)) { return System.Convert.ToDecimal(value, _Culture); }
            // Unboxing a value of another type throws InvalidCastException, which Write turns into
            // an OAException.
            if (columnType == typeof(BoolColumn)) { return (bool)value; }
            if (columnType == typeof(GuidColumn)) { return (Guid)value; }
            // Time columns store the time of day of a DateTime.
            if (columnType == typeof(TimeColumn)) { return value is DateTime moment ? moment : DateTime.MinValue.Add((TimeSpan)value); }
            if (columnType == typeof(DateColumn)) { return (DateTime)value; }
            return value;
        }
    }
}
