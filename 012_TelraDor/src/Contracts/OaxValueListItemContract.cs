/*
 * Positional record pairing a Value string with a DisplayValue string.
 */
namespace TelraDor.Contracts;

public sealed record OaxValueListItemContract(
    string Value,
    string DisplayValue);
