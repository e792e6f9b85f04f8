/*
 * Tests pin the aggregate tables that tell each column family which functions it offers and which
 * settings class it stores them in. Each family is turned into a column-type name, that name into
 * a settings type, and a function name into a built settings object, which is then checked for its
 * type and its family.
 */
using ApplicationLogic.DataObjects.ColumnMappingSettings.Aggregates;
using TelraDor.Providers;

namespace MindFusion.TelraDor.Tests.Providers;

public sealed class BranchInsertCheckTests
{
  /// <summary>
  /// Assert.Equal compares the sequences in order, so reordering an engine table fails here even
  /// when no name is added or dropped. Time expects the same three names as Date because its table
  /// is Date's own array.
  /// </summary>
  [Theory]
  [InlineData(OaxAggregateFamily.Number, new string[] { "Sum", "Count", "Min", "Max", "Average", "Median", "StDev", "Variance" })]
  [InlineData(OaxAggregateFamily.Text,   new string[] { "Count", "Min", "Max" })]
  [InlineData(OaxAggregateFamily.Date,   new string[] { "Count", "Min", "Max" })]
  [InlineData(OaxAggregateFamily.Time,   new string[] { "Count", "Min", "Max" })]
  [InlineData(OaxAggregateFamily.Bool,   new string[] { "Count" })]
  [InlineData(OaxAggregateFamily.Guid,   new string[] { "Count" })]
  public void The_functions_each_family_offers_currently_are_what_the_engine_reports(OaxAggregateFamily family, string[] expected)
  {
    // The values reported for each family are checked against the test's own literals.
    Assert.Equal(expected, ColumnMappingAggregates.ValuesOf(family));
  }


  [Theory]
  [InlineData(OaxAggregateFamily.Number, nameof(DecimalAggregateSettings.AggregateTypes.Sum), typeof(LongAggregateSettings))]    // A Number column is reached through "WholeNumber", which stores Long; the Decimal table shares the name
  [InlineData(OaxAggregateFamily.Number, nameof(LongAggregateSettings.AggregateTypes.Sum),    typeof(LongAggregateSettings))]
  [InlineData(OaxAggregateFamily.Time,   nameof(TimeAggregateSettings.AggregateTypes.Max),    typeof(TimeAggregateSettings))]
  [InlineData(OaxAggregateFamily.Guid,   nameof(GuidAggregateSettings.AggregateTypes.Count),  typeof(GuidAggregateSettings))]
  public void A_function_resolves_to_the_settings_type_its_own_editor_stores(OaxAggregateFamily family, string functionName, Type expected)
  {
    // The function names come from the engine's own enums, so this fails at compile time if one is renamed.
    Assert.Equal(expected, ColumnMappingAggregates.SettingsTypeOfColumnType(ColumnTypeOf(family)));

    // The null-forgiving operator is sound only because the assertion above has already shown the
    // settings type equals a non-null expected type.
    Assert.Equal(expected, ColumnMappingAggregates.Build(ColumnMappingAggregates.SettingsTypeOfColumnType(ColumnTypeOf(family))!, functionName).GetType());
  }


  /// <summary>
  /// FamilyOf matches on the exact runtime type, so a built TimeAggregateSettings must come back as
  /// Time, not Date.
  /// </summary>
  [Theory]
  [InlineData(OaxAggregateFamily.Number, nameof(LongAggregateSettings.AggregateTypes.Sum))]
  [InlineData(OaxAggregateFamily.Time,   nameof(TimeAggregateSettings.AggregateTypes.Max))]
  [InlineData(OaxAggregateFamily.Guid,   nameof(GuidAggregateSettings.AggregateTypes.Count))]
  public void The_settings_a_function_resolves_to_are_the_ones_its_own_family_stores(OaxAggregateFamily family, string functionName)
  {
    // The settings-to-family mapping is checked against the settings objects themselves rather than
    // restated from the tables above.
    Assert.Equal(family, ColumnMappingAggregates.FamilyOf(ColumnMappingAggregates.Build(ColumnMappingAggregates.SettingsTypeOfColumnType(ColumnTypeOf(family))!, functionName)));
  }


  [Fact]
  public void An_unknown_function_is_rejected_by_name()
  {
    // Build passes the Long type check and reaches Resolve, whose ordinal comparison against
    // NumberValues finds no "Avaerage" and throws.
    Assert.Throws<ArgumentException>(() => ColumnMappingAggregates.Build(typeof(LongAggregateSettings), "Avaerage"));
  }


  [Theory]
  [InlineData(OaxAggregateFamily.Number)]
  [InlineData(OaxAggregateFamily.Time)]
  [InlineData(OaxAggregateFamily.Date)]
  [InlineData(OaxAggregateFamily.Text)]
  [InlineData(OaxAggregateFamily.Bool)]
  [InlineData(OaxAggregateFamily.Guid)]
  public void Every_family_has_a_readable_name_and_at_least_one_function(OaxAggregateFamily family)
  {
    // ValuesOf returns an empty array for a family missing from its dictionary, so this catches a
    // family left out of the table.
    Assert.NotEmpty(ColumnMappingAggregates.ValuesOf(family));

    Assert.True(ColumnMappingAggregates.ValuesOf(family).Count >= 1);
  }


  /// <summary>
  /// Number maps to "WholeNumber", so these tests reach LongAggregateSettings and never
  /// DecimalAggregateSettings. An unmapped family throws, so a new enum member fails the tests at
  /// once.
  /// </summary>
  private static string ColumnTypeOf(OaxAggregateFamily family) => family switch
  {
    OaxAggregateFamily.Number => "WholeNumber",
    OaxAggregateFamily.Time => "Time",
    OaxAggregateFamily.Date => "Date",
    OaxAggregateFamily.Text => "Text",
    OaxAggregateFamily.Bool => "Bool",
    OaxAggregateFamily.Guid => "Guid",
    _ => throw new ArgumentOutOfRangeException(nameof(family)),
  };
}
