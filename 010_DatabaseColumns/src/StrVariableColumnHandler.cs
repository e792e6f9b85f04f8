using Database.IO.Reader;
using Database.IO.Writer;
using Database.Sets;
using System;
using System.IO;
using System.Xml.Linq;

namespace Database.Columns;

/// <summary>
/// Column handler,  handles operations for variable length String Columns
/// </summary>
public class StrVariableColumnHandler : StringColumnHandler
{
	/// <param name="name">The name</param>
	/// <param name="indexSet">The index set of the column</param>
	/// <param name="dataSet">The data set of the column</param>
	public StrVariableColumnHandler(string name, BaseIndexSet indexSet, DataSet? dataSet = null) : base(name, indexSet, dataSet)
	{
	}

	public StrVariableColumnHandler(XDocument xml, TableHandler parentTable, bool restoredFromBackup) : base(xml, parentTable, restoredFromBackup)
	{
	}

	/// <summary>
	/// Sets the data of this column handler to use a <see cref="VariableStringReader"/>. Useful for data collection,  modifying or exporting
	/// </summary>
	/// <exception cref="IOException">If the column is already reading</exception>
	/// <exception cref="NullReferenceException">When <see cref="DataSet"/> is null</exception>
	public override void StartReading()
	{
		if (DataSet == null) throw new NullReferenceException("Column has no attatched DataSet");
		if (Reader != null) throw new IOException($"Column {Name} is already reading");
		// The third argument is true when the index set is not sorted. Values are buffered 10000
		// at a time.
		Reader = new VariableStringReader(DataSet.GetDataLocation(ParentTable.Database), 10000, !IndexSet.IsSorted);
		// Restart from the first value so GetNextValue reads from the beginning. ValueCount comes
		// from the reader, not from the index set.
		currentIndex = 0;
		ValueCount = Reader.Count();
	}

	/// <summary>
	/// Sets the data of this column handler to use a <see cref="VariableStringWriter"/>. Useful for writing and creating new data.
	/// </summary>
	/// <param name="buffersize">Size of the write buffer</param>
	/// <returns>The path of the data file</returns>
	/// <exception cref="IOException">If the column is already writing</exception>
	public override string StartWriting(int buffersize = 10000)
	{
		string dpath = Path.Combine(ParentTable.DataPath, ID.ToString());

		// The path is built before this check, so it is returned only when a new writer is
		// created.
		if (Writer != null) throw new IOException($"Column {Name} is already writing");
		Writer = new VariableStringWriter(dpath, buffersize);

		return dpath;
	}

	public override BaseColumnHandler FromIndexSet(IndexSet set)
	{
		// Unlike Clone, ValueCount is not copied here, because the new index set decides which
		// rows are visible.
		StrVariableColumnHandler handler = new(Name, set, DataSet!.Clone())
		{
			IsOriginal = false,
			NULL_VALUE = this.NULL_VALUE,
		};
		return handler;
	}

	public override BaseColumnHandler Clone()
	{

		StrVariableColumnHandler handler = new(Name, IndexSet.Clone(), DataSet!.Clone())
		{
			ValueCount = ValueCount,
			IsOriginal = false,
			NULL_VALUE = this.NULL_VALUE,
		};
		return handler;
	}

	internal override BaseColumnHandler CloneWithoutIndex()
	{
		// The returned handler has no index set, so callers must not use members that go through
		// IndexSet.
		StrVariableColumnHandler handler = new(Name, null!, DataSet!.Clone())
		{
			ValueCount = ValueCount,
			IsOriginal = false,
			NULL_VALUE = this.NULL_VALUE,
		};
		return handler;
	}
}
