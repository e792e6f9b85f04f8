/*
 * Record giving an allowed column type, minimum and maximum column counts, and boolean capability
 * flags.
 */
namespace TelraDor.Contracts;

public sealed record OaxColumnMappingContract(
    string AllowedColumnType,
    int MinColumns,
    int MaxColumns,
    bool CanFilter,
    bool CanAggregate,
    bool CanSort,
    bool IsImportMapping);
