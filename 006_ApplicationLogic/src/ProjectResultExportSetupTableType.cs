/*
 * Lists the table formats a table export can write: OATable, CSV, JSON.
 */
using System;

namespace ApplicationLogic
{
    [Flags]
    public enum ProjectResultExportSetupTableType
    {
        OATable,
        CSV,
        JSON,
    }
}
