namespace TelraDor.Contracts
{
    /// <summary>One column name/label/type of a result's table shape.</summary>
    public sealed record OaxTableColumnContract(
        string Name,
        string DisplayName,
        string DataType);
}
