/*
 * Defines three immutable records that carry data for JSON output: a list of column statistics,
 * one parameter or variable entry, and a page of table columns. Each record keeps its values in
 * private readonly backing fields. Those fields can be set through the constructor or through init
 * accessors, and the read-only properties expose them. A Deconstruct method returns the values in
 * the same order as the constructor. Attributes on the properties control which values are left
 * out of the JSON.
 */
namespace TelraDor.Contracts;

/// <summary>
/// Common column-statistics list.
/// </summary>
public sealed record OaxColumnStatisticsListContract
{
	/// <summary>
	/// The constructor writes straight to the backing fields and checks nothing, so null strings or
	/// rows are stored exactly as passed. The parameter order matches Deconstruct, so a value taken
	/// apart and rebuilt keeps every field in place.
	/// </summary>
	public OaxColumnStatisticsListContract( OaxNodeId LocalId, string ResultName, string Computation, OaxRows<OaxColumnStatisticsContract> Columns, OaxRows<OaxColumnStatisticsTypeNoteContract> TypeNotes, string Next ) { this._localID_ = LocalId; this._resultName_ = ResultName; this._computation_ = Computation; this._columns_ = Columns; this._typeNotes_ = TypeNotes; this._next_ = Next; }

	/// <summary>
	/// This field is readonly and set only through the constructor or the init accessor. It
	/// therefore cannot change after object initialization or a with-expression, and record
	/// equality compares it like the other backing fields.
	/// </summary>
	private readonly OaxNodeId _localID_;
	/// <summary>
	/// Internal node identifier (LocalID).
	/// </summary>
	public OaxNodeId LocalId
	{
		get => this._localID_;
		init => this._localID_ = value;
	}
	private readonly string _resultName_;
	public string ResultName
	{
		get => this._resultName_;
		init => this._resultName_ = value;
	}
	/// <summary>
	/// Only null is skipped by the JsonIgnore condition below. An empty string is still written to
	/// the JSON.
	/// </summary>
	private readonly string _computation_;
	/// <summary>
	/// Missing when absent.
	/// </summary>
	[System.Text.Json.Serialization.JsonIgnore( Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull )]
	public string Computation
	{
		get => this._computation_;
		init => this._computation_ = value;
	}
	private readonly OaxRows<OaxColumnStatisticsContract> _columns_;
	public OaxRows<OaxColumnStatisticsContract> Columns
	{
		get => this._columns_;
		init => this._columns_ = value;
	}
	private readonly OaxRows<OaxColumnStatisticsTypeNoteContract> _typeNotes_;
	public OaxRows<OaxColumnStatisticsTypeNoteContract> TypeNotes
	{
		get => this._typeNotes_;
		init => this._typeNotes_ = value;
	}
	private readonly string _next_;
	public string Next
	{
		get => this._next_;
		init => this._next_ = value;
	}

	/// <summary>
	/// Supports positional deconstruction, for example var (id, name, comp, cols, notes, next) =
	/// list. The outputs come in constructor order.
	/// </summary>
	public void Deconstruct( out OaxNodeId LocalId, out string ResultName, out string Computation, out OaxRows<OaxColumnStatisticsContract> Columns, out OaxRows<OaxColumnStatisticsTypeNoteContract> TypeNotes, out string Next ) { LocalId = this.LocalId; ResultName = this.ResultName; Computation = this.Computation; Columns = this.Columns; TypeNotes = this.TypeNotes; Next = this.Next; }
}

/// <summary>
/// Common parameter / variable entry.
/// </summary>
public sealed record OaxParameterEntryContract
{
	/// <summary>
	/// The constructor does no validation. For example, ValueMasked can be false while Value is
	/// null, and FromNode can be set while FromResult and FromParameter are null.
	/// </summary>
	public OaxParameterEntryContract( int Index, string Value, string DisplayValue, string ValueTreatment, bool ValueMasked, string ValueWithheldReason, OaxNodeId FromNode, string FromResult, string FromParameter ) { this._index_ = Index; this._value_ = Value; this._displayValue_ = DisplayValue; this._valueTreatment_ = ValueTreatment; this._valueMasked_ = ValueMasked; this._valueWithheldReason_ = ValueWithheldReason; this._fromNode_ = FromNode; this._fromResult_ = FromResult; this._fromParameter_ = FromParameter; }

	/// <summary>
	/// Index has no range check, so negative values or duplicate indexes across entries are kept as
	/// given.
	/// </summary>
	private readonly int _index_;
	public int Index
	{
		get => this._index_;
		init => this._index_ = value;
	}
	private readonly string _value_;
	/// <summary>
	/// Raw value — present only if allowed by policy. May be missing if ValueMasked=true.
	/// </summary>
	public string Value
	{
		get => this._value_;
		init => this._value_ = value;
	}
	private readonly string _displayValue_;
	/// <summary>
	/// Display value — sanitized convenience view. May be masked.
	/// </summary>
	public string DisplayValue
	{
		get => this._displayValue_;
		init => this._displayValue_ = value;
	}
	private readonly string _valueTreatment_;
	public string ValueTreatment
	{
		get => this._valueTreatment_;
		init => this._valueTreatment_ = value;
	}
	/// <summary>
	/// A bool field defaults to false, so an entry created through an object initializer that never
	/// sets ValueMasked counts as unmasked.
	/// </summary>
	private readonly bool _valueMasked_;
	/// <summary>
	/// Omitted from JSON when false.
	/// </summary>
	[OaxOmitWhenAllFalse]
	public bool ValueMasked
	{
		get => this._valueMasked_;
		init => this._valueMasked_ = value;
	}
	private readonly string _valueWithheldReason_;
	public string ValueWithheldReason
	{
		get => this._valueWithheldReason_;
		init => this._valueWithheldReason_ = value;
	}
	private readonly OaxNodeId _fromNode_;
	/// <summary>
	/// If a parameter-derived value, reference to the originating parameter.
	/// </summary>
	public OaxNodeId FromNode
	{
		get => this._fromNode_;
		init => this._fromNode_ = value;
	}
	private readonly string _fromResult_;
	public string FromResult
	{
		get => this._fromResult_;
		init => this._fromResult_ = value;
	}
	private readonly string _fromParameter_;
	public string FromParameter
	{
		get => this._fromParameter_;
		init => this._fromParameter_ = value;
	}

	/// <summary>
	/// Returns all nine values in the constructor's order, so a caller can match on Value and
	/// ValueMasked together in one positional pattern.
	/// </summary>
	public void Deconstruct( out int Index, out string Value, out string DisplayValue, out string ValueTreatment, out bool ValueMasked, out string ValueWithheldReason, out OaxNodeId FromNode, out string FromResult, out string FromParameter ) { Index = this.Index; Value = this.Value; DisplayValue = this.DisplayValue; ValueTreatment = this.ValueTreatment; ValueMasked = this.ValueMasked; ValueWithheldReason = this.ValueWithheldReason; FromNode = this.FromNode; FromResult = this.FromResult; FromParameter = this.FromParameter; }
}

/// <summary>
/// Common column-page view — a page of columns.
/// </summary>
public sealed record OaxColumnNamePageContract
{
	/// <summary>
	/// The constructor does not check that Offset and the count of Columns stay within Total. It
	/// also does not check that ContinueAt agrees with them. All values are stored as passed.
	/// </summary>
	public OaxColumnNamePageContract( OaxNodeId LocalId, string List, string Source, int Total, int Offset, OaxRows<OaxTableColumnContract> Columns, int? ContinueAt ) { this._localID_ = LocalId; this._list_ = List; this._source_ = Source; this._total_ = Total; this._offset_ = Offset; this._columns_ = Columns; this._continueAt_ = ContinueAt; }

	private readonly OaxNodeId _localID_;
	/// <summary>
	/// Internal node identifier (LocalID).
	/// </summary>
	public OaxNodeId LocalId
	{
		get => this._localID_;
		init => this._localID_ = value;
	}
	private readonly string _list_;
	public string List
	{
		get => this._list_;
		init => this._list_ = value;
	}
	private readonly string _source_;
	public string Source
	{
		get => this._source_;
		init => this._source_ = value;
	}
	private readonly int _total_;
	public int Total
	{
		get => this._total_;
		init => this._total_ = value;
	}
	private readonly int _offset_;
	public int Offset
	{
		get => this._offset_;
		init => this._offset_ = value;
	}
	private readonly OaxRows<OaxTableColumnContract> _columns_;
	public OaxRows<OaxTableColumnContract> Columns
	{
		get => this._columns_;
		init => this._columns_ = value;
	}
	/// <summary>
	/// The nullable int separates "no next page" (null, which is dropped from the JSON) from a real
	/// position. For example, ContinueAt = 0 is not null, so it is still written, even though it
	/// points back to the first column.
	/// </summary>
	private readonly int? _continueAt_;
	/// <summary>
	/// Missing on the last page.
	/// </summary>
	[System.Text.Json.Serialization.JsonIgnore( Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull )]
	public int? ContinueAt
	{
		get => this._continueAt_;
		init => this._continueAt_ = value;
	}

	/// <summary>
	/// The outputs come in constructor order. Deconstructing to (id, list, source, total, offset,
	/// cols, next) and testing next for null checks for the last page without reading the
	/// properties one by one.
	/// </summary>
	public void Deconstruct( out OaxNodeId LocalId, out string List, out string Source, out int Total, out int Offset, out OaxRows<OaxTableColumnContract> Columns, out int? ContinueAt ) { LocalId = this.LocalId; List = this.List; Source = this.Source; Total = this.Total; Offset = this.Offset; Columns = this.Columns; ContinueAt = this.ContinueAt; }
}
