namespace ApplicationLogic.Licensing
{
  /// <summary>
  /// The second half of McpLicenseHandler: the order in which licence names are listed.
  /// </summary>
  public sealed partial class McpLicenseHandler
  {
    /// <summary>
    /// The given names in NameOrder (each prerequisite before the licenses that depend on it);
    /// names NameOrder does not know follow in ordinal order.
    /// </summary>
    private static IEnumerable<string> OrderedNames(IEnumerable<string> names)
    {
      List<string> list = names.Distinct(StringComparer.Ordinal).ToList();
      return list
          .OrderBy(name => Array.IndexOf(NameOrder, name) is int index && index >= 0 ? index : NameOrder.Length)
          .ThenBy(name => name, StringComparer.Ordinal)
          .ToList();
    }
  }
}
