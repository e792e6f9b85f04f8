/*
 * Exception that names a type missing from the contract catalogue and keeps that type for callers.
 */
namespace TelraDor.Contracts;

public sealed partial class OaxContractViolationException
{
    public OaxContractViolationException(Type offendingType)
        : base("Type '" + offendingType?.FullName + "' is not in the contract catalogue.")
        => OffendingType = offendingType;
}
