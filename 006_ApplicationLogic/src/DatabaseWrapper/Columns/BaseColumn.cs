/*
 * Wraps the database layer's column handlers in application-side column classes, one subclass per
 * value type, and each member forwards to the handler held in _Column. A column gets its handler
 * from a subclass's CreateColumn, or from CreateColumnWrapper, which picks the subclass from the
 * handler's runtime type. Reading runs StartReading, then GetNext or GetValueAt, then
 * FinishReading. Writing runs StartWriting, then WriteValue or FillColumn, then FinishWriting. The
 * static Convert methods translate between wrapper types and handler types in both directions.
 */
using System;
using OAAppFrame.Common;

using DB_Sets = Database.Sets;
using DB_Columns =  Database.Columns;
using Datasets = ApplicationLogic.DatabaseWrapper.Sets;

namespace ApplicationLogic.DatabaseWrapper.Columns
{
    public abstract class BaseColumn
    {
        /// <summary>
        /// Handler behind every member. The parameterless constructor leaves it null until
        /// CreateColumn or CreateColumnWrapper assigns it, so calls before that throw
        /// NullReferenceException. IndexColumn is the exception, because its constructor sets it.
        /// </summary>
        internal DB_Columns.BaseColumnHandler _Column;

        /// <summary>
        /// Subclasses replace _Column with a new handler of their own type in the database's
        /// underlying store, passing isOriginal through.
        /// </summary>
        public abstract void CreateColumn(DatabaseWrapper database, string colName, bool isOriginal = true);

        /// <summary>
        /// Subclasses return a new wrapper of their own class; IndexColumn gives it a fresh handler
        /// instead of a clone.
        /// </summary>
        public abstract BaseColumn Clone();

        public BaseColumn() {}

        public void SetFormat(string format)
        {
            _Column.DataFormat = format;
        }

        public int GetNextValuePosition()
        {
            return _Column.GetCurrentIndex();
        }

        public int Count()
        {
            return _Column.Count();
        }

        public string GetName()
        {
            return _Column.Name;
        }

        public void SetName(string name)
        {
            _Column.Name = name;
        }

        public Type GetDataType()
        {
            return _Column.DataType;
        }

        public bool IsOriginal()
        {
            return _Column.IsOriginal;
        }

        public void IsOriginal(bool original)
        {
            _Column.IsOriginal = original;
        }

        public object GetNext()
        {
            return _Column.GetNextValue();
        }
        public object GetValueAt(int index)
        {
            return _Column.GetValueAt(index);
        }

        public string GetValueAt(int index, string formatString)
        {
            return _Column.GetValueAt(index, formatString);
        }

        /// <summary>
        /// If starting fails, the handler is closed again through FinishReading before the
        /// exception leaves, so the caller must not call FinishReading for a failed start.
        /// </summary>
        public void StartReading()
        {
            DatabaseWrapper.DBLogger.Debug($"Start Reading from Column '{GetName()}'");

            // FileNotFoundException must stay ahead of IOException, its base class, or a missing
            // file would be reported as in use. A missing file, a file in use and a
            // NullReferenceException become OAException code 1000, with a localized message naming
            // the column. The bare catch rethrows every other exception unchanged.
            try
            {
                _Column.StartReading();
            }
            catch (System.IO.FileNotFoundException ex)
            {
                _Column.FinishReading();
                throw new ApplicationLogic.Exceptions.OAException(String.Format(ApplicationLogic.Application.LanguageHandler.AllText.Messages.Errors.T1_DBColumnFileNotFound, this.GetName()), 1000, ex);
            }
            catch (System.IO.IOException ex)
            {
                _Column.FinishReading();
                throw new ApplicationLogic.Exceptions.OAException(String.Format(ApplicationLogic.Application.LanguageHandler.AllText.Messages.Errors.T1_DBColumnInUse, this.GetName()), 1000, ex);
            }
            catch (System.NullReferenceException ex)
            {
                _Column.FinishReading();
                throw new ApplicationLogic.Exceptions.OAException(String.Format(ApplicationLogic.Application.LanguageHandler.AllText.Messages.Errors.T1_NoDataSet, this.GetName()), 1000, ex);
            }
            catch { _Column.FinishReading(); throw; }
        }

        public void FinishReading()
        {
            DatabaseWrapper.DBLogger.Debug($"Finish Reading from Column '{GetName()}'");

            _Column.FinishReading();
        }

        /// <summary>
        /// Returns the handler's string result. Only IOException is translated, into the same
        /// in-use OAException as in StartReading, and unlike StartReading no cleanup call is made
        /// on failure.
        /// </summary>
        public string StartWriting(int buffersize = 1000)
        {
            DatabaseWrapper.DBLogger.Debug($"Start Writing to Column '{GetName()}', Buffersize {buffersize}");

            try
            {
                return _Column.StartWriting(buffersize);
            }
            catch (System.IO.IOException ex)
            {
                throw new ApplicationLogic.Exceptions.OAException(String.Format(ApplicationLogic.Application.LanguageHandler.AllText.Messages.Errors.T1_DBColumnInUse, this.GetName()), 1000, ex);
            }
        }

        /// <summary>
        /// useResultAsNewDataSet goes straight to the handler, and the handler's string result is
        /// returned.
        /// </summary>
        public string FinishWriting(bool useResultAsNewDataSet = true)
        {
            DatabaseWrapper.DBLogger.Debug($"Finish Writing to Column '{GetName()}', Use as new DataSet '{useResultAsNewDataSet}'");

            return _Column.FinishWriting(useResultAsNewDataSet);
        }

        public void WriteValue(object value)
        {
            _Column.WriteValue(value);
        }

        public void WriteValue(string value)
        {
            _Column.WriteValue(value);
        }

        /// <summary>
        /// DateColumn, DecimalColumn, LongColumn and TimeColumn override this with real patterns,
        /// while BoolColumn, TextColumn and IndexColumn keep the empty string.
        /// </summary>
        public virtual string GetDefaultFormatString()
        {
            return "";
        }

        public void FillColumn(object value, int amount)
        {
            _Column.FillColumn(value, amount);
        }

        /// <summary>
        /// Tests the object's type in a fixed order and wraps that same handler object, without
        /// cloning it, in the first matching subclass. Because `is` also matches derived types, any
        /// StringColumnHandler subtype becomes a TextColumn.
        /// </summary>
        public static BaseColumn CreateColumnWrapper(object column)
        {
            if (column is DB_Columns.LongColumnHandler lCol)
                return new LongColumn() { _Column = lCol };

            if (column is Database.Columns.DecimalColumnHandler dCol)
                return new DecimalColumn() { _Column = dCol };

            if (column is DB_Columns.StringColumnHandler sCol)
                return new TextColumn() { _Column = sCol };

            if (column is Database.Columns.TimeColumnHandler tCol)
                return new TimeColumn() { _Column = tCol };

            if (column is Database.Columns.DateColumnHandler dTCol)
                return new DateColumn() { _Column = dTCol };

            if (column is Database.Columns.BoolColumnHandler bCol)
                return new BoolColumn() { _Column = bCol };

            if (column is DB_Columns.GuidColumnHandler gCol)
                return new GuidColumn() { _Column = gCol };

            if (column is Database.Columns.IndexColumnHandler iCol)
                return new IndexColumn() { _Column = iCol };

            // Reached for null or for an unknown type. With null, the null-conditional chain
            // leaves the name empty in the message.
            throw new ApplicationLogic.Exceptions.OAException("No Columnwrapper implemented for Column " + column?.GetType()?.Name, 50);
        }
        
        /// <summary>
        /// TextColumn maps only to CachedStrVariableColumnHandler, so a text column that started as
        /// StrVariableColumnHandler or Str16ColumnHandler comes back from a round trip as
        /// CachedStrVariableColumnHandler.
        /// </summary>
        internal static Type ConvertFromWrapper(Type wrapperType)
        {   // NOTE: Changes have to be in ConvertToWrapper() and in ColumnStatistics() too
            if (wrapperType == typeof(LongColumn))
                return typeof(DB_Columns.LongColumnHandler);

            if (wrapperType == typeof(DecimalColumn))
                return typeof(DB_Columns.DecimalColumnHandler);

            if (wrapperType == typeof(TextColumn))
                return typeof(DB_Columns.CachedStrVariableColumnHandler);

            if (wrapperType == typeof(TimeColumn))
                return typeof(DB_Columns.TimeColumnHandler);

            if (wrapperType == typeof(DateColumn))
                return typeof(DB_Columns.DateColumnHandler);

            if (wrapperType == typeof(BoolColumn))
                return typeof(DB_Columns.BoolColumnHandler);

            if (wrapperType == typeof(GuidColumn))
                return typeof(DB_Columns.GuidColumnHandler);

            if (wrapperType == typeof(IndexColumn))
                return typeof(DB_Columns.IndexColumnHandler);

            throw new ApplicationLogic.Exceptions.OAException($"Wrapper type {wrapperType} not found", 50);
        }

        /// <summary>
        /// Matches by exact type equality, so a derived handler type is not found here, although
        /// CreateColumnWrapper would accept it. Three text handler types all map to TextColumn.
        /// </summary>
        internal static Type ConvertToWrapper(Type internalType)
        {   // NOTE: Changes have to be in ConvertFromWrapper() and in ColumnStatistics() too
            if (internalType == typeof(DB_Columns.LongColumnHandler))
                return typeof(LongColumn);

            if (internalType == typeof(DB_Columns.DecimalColumnHandler))
                return typeof(DecimalColumn);

            if (internalType == typeof(DB_Columns.CachedStrVariableColumnHandler))
                return typeof(TextColumn);

            if (internalType == typeof(DB_Columns.StrVariableColumnHandler))
                return typeof(TextColumn);

            if (internalType == typeof(DB_Columns.Str16ColumnHandler))
                return typeof(TextColumn);

            if (internalType == typeof(DB_Columns.TimeColumnHandler))
                return typeof(TimeColumn);

            if (internalType == typeof(DB_Columns.DateColumnHandler))
                return typeof(DateColumn);

            if (internalType == typeof(DB_Columns.BoolColumnHandler))
                return typeof(BoolColumn);

            if (internalType == typeof(DB_Columns.GuidColumnHandler))
                return typeof(GuidColumn);

            if (internalType == typeof(DB_Columns.IndexColumnHandler))
                return typeof(IndexColumn);

            throw new ApplicationLogic.Exceptions.OAException($"Wrapper type {internalType} not found", 50);
        }

        /// <summary>
        /// The database layer picks the handler type for dataType, and that type is then converted,
        /// so the result is a wrapper type such as LongColumn rather than a handler. A handler type
        /// without a mapping throws from ConvertToWrapper.
        /// </summary>
        internal static Type GetCorrespondingColumnHandler(Type dataType)
        {
            return ConvertToWrapper(DB_Columns.BaseColumnHandler.GetCorrespondingColumnHandler(dataType));
        }
    }
} //ApplicationLogic.DatabaseWrapper.Columns
