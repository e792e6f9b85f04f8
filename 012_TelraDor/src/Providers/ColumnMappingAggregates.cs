using ApplicationLogic.DataObjects.ColumnMappingSettings.Aggregates;
using ApplicationLogic.DataTypes.DataObjects.ColumnMappingSettings.Sort;

namespace TelraDor.Providers;

/// <summary>
/// What each aggregate family's editor offers, and how a function name becomes the settings
/// object its own editor stores (BRN-R-32-09 Q3).
/// </summary>
/// <remarks>
/// A NUMBER binding is stored as LongAggregateSettings or DecimalAggregateSettings, never the
/// base class. Long and Decimal share NumberAggregateSettings.AggregateTypes, which is why
/// ValuesOf reports the family by column type alone.
/// </remarks>
internal static class ColumnMappingAggregates
{
  /// <summary>The aggregate value each family's functions accept, by the name the engine's
  /// own enum reports.</summary>
  private static readonly NumberAggregateSettings.AggregateTypes[] NumberValues =
  {
    NumberAggregateSettings.AggregateTypes.Sum,
    NumberAggregateSettings.AggregateTypes.Count,
    NumberAggregateSettings.AggregateTypes.Min,
    NumberAggregateSettings.AggregateTypes.Max,
    NumberAggregateSettings.AggregateTypes.Average,
    NumberAggregateSettings.AggregateTypes.Median,
    NumberAggregateSettings.AggregateTypes.StDev,
    NumberAggregateSettings.AggregateTypes.Variance,
  };

  /// <summary>
  /// This order is the order ValuesOf reports and the tests compare against. It also limits which
  /// names Build accepts for text columns.
  /// </summary>
  private static readonly TextAggregateSettings.AggregateTypes[] TextValues =
  {
    TextAggregateSettings.AggregateTypes.Count,
    TextAggregateSettings.AggregateTypes.Min,
    TextAggregateSettings.AggregateTypes.Max,
  };

  /// <summary>
  /// TimeValues returns this same array, so changing it also changes what Time columns offer and
  /// accept.
  /// </summary>
  private static readonly DateAggregateSettings.AggregateTypes[] DateValues =
  {
    DateAggregateSettings.AggregateTypes.Count,
    DateAggregateSettings.AggregateTypes.Min,
    DateAggregateSettings.AggregateTypes.Max,
  };

  /// <summary>
  /// The same functions the Date editor offers: a TIME column's settings derive from
  /// DateAggregateSettings and share its values.
  /// </summary>
  private static ApplicationLogic.DataObjects.ColumnMappingSettings.Aggregates.DateAggregateSettings.AggregateTypes[] TimeValues => DateValues;

  private static readonly BoolAggregateSettings.AggregateTypes[] BoolValues =
  {
    BoolAggregateSettings.AggregateTypes.Count,
  };

  private static readonly GuidAggregateSettings.AggregateTypes[] GuidValues =
  {
    GuidAggregateSettings.AggregateTypes.Count,
  };

  /// <summary>
  /// Static fields initialise in declaration order, so this must stay below the arrays it reads.
  /// Moved above them, Names would get null and Select would throw during type initialisation. A
  /// family missing here gets an empty list from ValuesOf, so Allows rejects every function for it.
  /// </summary>
  private static readonly Dictionary<OaxAggregateFamily, string[]> Values = new()
  {
    [OaxAggregateFamily.Number] = Names(NumberValues),
    [OaxAggregateFamily.Text] = Names(TextValues),
    [OaxAggregateFamily.Date] = Names(DateValues),
    [OaxAggregateFamily.Time] = Names(TimeValues),
    [OaxAggregateFamily.Bool] = Names(BoolValues),
    [OaxAggregateFamily.Guid] = Names(GuidValues),
  };

  /// <summary>
  /// SortModes reads this array during initialisation, so it has to stay declared above SortModes.
  /// </summary>
  private static readonly SortSettings.SortMode[] SortValues =
  {
    SortSettings.SortMode.Default,
    SortSettings.SortMode.Asc,
    SortSettings.SortMode.Desc,
  };

  /// <summary>The column sort functions, by the name the engine's own enum reports.</summary>
  internal static readonly string[] SortModes = Names(SortValues);

  /// <summary>The functions this family's editor offers, by the name the engine's enum reports (BRN-R-32-09 Q3).</summary>
  internal static IReadOnlyList<string> ValuesOf(OaxAggregateFamily family) => Values.TryGetValue(family, out string[]? values) ? values : Array.Empty<string>();

  /// <summary>
  /// The comparison is ordinal: "sum" is rejected where "Sum" is offered.
  /// </summary>
  internal static bool Allows(OaxAggregateFamily family, string aggregate) => ValuesOf(family).Contains(aggregate, StringComparer.Ordinal);

  /// <summary>
  /// The family whose functions a column of this column-type name offers, or null when the
  /// name is not one this edits.
  /// </summary>
  internal static OaxAggregateFamily? FamilyOfColumnType(string columnDataType) => columnDataType switch
  {
    "WholeNumber" or "RealNumber" => OaxAggregateFamily.Number,
    "Text" => OaxAggregateFamily.Text,
    "Date" => OaxAggregateFamily.Date,
    "Time" => OaxAggregateFamily.Time,
    "Bool" => OaxAggregateFamily.Bool,
    "Guid" => OaxAggregateFamily.Guid,
    _ => null,
  };

  /// <summary>The family a settings object's aggregate belongs to, or null for a settings shape these STTs never author.</summary>
  internal static OaxAggregateFamily? FamilyOf(BaseAggregateSettings? settings) => settings?.GetType() switch
  {
    // Long and Decimal both derive from NumberAggregateSettings and share its value table, which is why
    // switching a column's type between integer and decimal never needs a different function name.
    var type when type == typeof(LongAggregateSettings) => OaxAggregateFamily.Number,
    var type when type == typeof(DecimalAggregateSettings) => OaxAggregateFamily.Number,
    var type when type == typeof(TextAggregateSettings) => OaxAggregateFamily.Text,
    var type when type == typeof(TimeAggregateSettings) => OaxAggregateFamily.Time,
    var type when type == typeof(DateAggregateSettings) => OaxAggregateFamily.Date,
    var type when type == typeof(BoolAggregateSettings) => OaxAggregateFamily.Bool,
    var type when type == typeof(GuidAggregateSettings) => OaxAggregateFamily.Guid,
    _ => null,
  };

  /// <summary>A settings object's aggregate, by name, or null when it has none this STT reads.</summary>
  internal static string? NameOf(BaseAggregateSettings? settings) => settings switch
  {
    TimeAggregateSettings time => time.Aggregate.ToString(),
    DateAggregateSettings date => date.Aggregate.ToString(),
    NumberAggregateSettings number => number.Aggregate.ToString(),
    TextAggregateSettings text => text.Aggregate.ToString(),
    BoolAggregateSettings boolean => boolean.Aggregate.ToString(),
    GuidAggregateSettings guid => guid.Aggregate.ToString(),
    _ => null,
  };

  /// <summary>A family's name as this STT's own answers say it ("number", not "Number").</summary>
  internal static string Readable(OaxAggregateFamily family) => family switch
  {
    OaxAggregateFamily.Number => "number",
    OaxAggregateFamily.Text => "text",
    OaxAggregateFamily.Date => "date",
    OaxAggregateFamily.Time => "time",
    OaxAggregateFamily.Bool => "yes/no",
    OaxAggregateFamily.Guid => "guid",
    _ => family.ToString(),
  };

  /// <summary>
  /// The real settings class a column of this column-type name stores its aggregate in, or
  /// null for a name that is not known.
  /// </summary>
  internal static Type? SettingsTypeOfColumnType(string columnDataType) => columnDataType switch
  {
    "WholeNumber" => typeof(LongAggregateSettings),
    "RealNumber" => typeof(DecimalAggregateSettings),
    "Text" => typeof(TextAggregateSettings),
    "Date" => typeof(DateAggregateSettings),
    "Time" => typeof(TimeAggregateSettings),
    "Bool" => typeof(BoolAggregateSettings),
    "Guid" => typeof(GuidAggregateSettings),
    _ => null,
  };

  /// <summary>
  /// A settings object carrying the named function, of the type the column's own editor
  /// stores (BRN-R-32-09 Q3). Throws when the name is not one this family offers.
  /// </summary>
  internal static BaseAggregateSettings Build(Type settingsType, string aggregate)
  {
    // These checks use exact type equality, so their order does not matter. A subclass of a listed
    // class, or a null type, falls through to the throw.
    if (settingsType == typeof(LongAggregateSettings))
    {
      // Long and Decimal resolve against the same NumberValues, so one function name serves both
      // whole and real number columns.
      return new LongAggregateSettings { Aggregate = Resolve(NumberValues, aggregate) };
    }

    if (settingsType == typeof(DecimalAggregateSettings))
    {
      return new DecimalAggregateSettings { Aggregate = Resolve(NumberValues, aggregate) };
    }

    if (settingsType == typeof(TextAggregateSettings))
    {
      return new TextAggregateSettings { Aggregate = Resolve(TextValues, aggregate) };
    }

    if (settingsType == typeof(TimeAggregateSettings))
    {
      return new TimeAggregateSettings { Aggregate = Resolve(TimeValues, aggregate) };
    }

    if (settingsType == typeof(DateAggregateSettings))
    {
      return new DateAggregateSettings { Aggregate = Resolve(DateValues, aggregate) };
    }

    if (settingsType == typeof(BoolAggregateSettings))
    {
      return new BoolAggregateSettings { Aggregate = Resolve(BoolValues, aggregate) };
    }

    if (settingsType == typeof(GuidAggregateSettings))
    {
      return new GuidAggregateSettings { Aggregate = Resolve(GuidValues, aggregate) };
    }

    throw new ArgumentException($"No aggregate settings class is known for '{settingsType}'.", nameof(settingsType));
  }

  /// <summary>
  /// Sort names resolve the same way as aggregates: exact, ordinal, and limited to SortValues.
  /// </summary>
  internal static SortSettings BuildSort(string sort) => new() { Mode = Resolve(SortValues, sort) };

  /// <summary>
  /// Only the listed values are searched. An enum member the engine defines but this family does
  /// not offer is rejected, and so is a numeric string.
  /// </summary>
  private static T Resolve<T>(T[] values, string name)
    where T : struct, Enum
  {
    foreach (T value in values)
    {
      if (string.Equals(value.ToString(), name, StringComparison.Ordinal))
      {
        return value;
      }
    }

    throw new ArgumentException($"'{name}' is not one of the functions this family offers.", nameof(name));
  }

  private static string[] Names<T>(T[] values)
    where T : struct, Enum
  {
    return values.Select(value => value.ToString()).ToArray();
  }
}
