/*
 * Immutable record holding a column type, column-count bounds and capability flags.
 */
namespace ApplicationLogic.Apps
{
    public sealed record AppColumnMappingDto(string AllowedColumnType, int MinColumns, int MaxColumns, bool CanFilter, bool CanAggregate, bool CanSort, bool IsImportMapping);
}
