namespace lanvaRix.Data;

/// <summary>
/// Data type of a data series. The member names are written as "dataType" tags into data JSON,
/// so renaming them stops saved files from loading.
/// </summary>
public enum SeriesDataType
{
    String,
    Int32,
    Int64,
    Decimal,
    Float,
    DateTime,
    Boolean,
    Double,
    TimeSpan,
    UInt,
    ULong,
}
