/*
 * Holds one grouped value of a column: its display key, occurrence count and raw value, plus up to
 * ten preview entries for the combined rest group.
 */
using System.Collections.Generic;

namespace Database.Columns;
public readonly struct ColumnGroup
{
    public readonly string Key;
    public readonly int Amount;
    public readonly object Value;
    public readonly List<(string Key, int Amount)>? PreviewValues;

    public ColumnGroup(string key, int amount, object value, List<(string Key, int Amount)>? previewValues = null)
    {
        Key = key;
        Amount = amount;
        Value = value;
        PreviewValues = previewValues;
    }
}
