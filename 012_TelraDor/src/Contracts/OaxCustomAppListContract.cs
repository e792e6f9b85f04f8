namespace TelraDor.Contracts;

/// <summary>
/// Liste-contract for custom apps (<c>.oax</c>-filer).
/// Indeholder én entry pr. custom-app-node.
/// </summary>
public sealed record OaxCustomAppListContract(
    OaxRows<OaxCustomAppContract> Apps,
    string Next);
