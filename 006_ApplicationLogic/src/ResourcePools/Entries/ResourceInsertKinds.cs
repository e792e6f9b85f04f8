/*
 * Insert kinds for resource files, plus an extension method saying which kinds create a link.
 */
namespace ApplicationLogic.ResourcePools.Entries
{
    /// <summary>
    /// Describes how a resource relates to an inserted node.
    /// </summary>
    public enum ResourceInsertKind
    {
        NotInsertable,

        TextImport,

        ExcelImport,

        DorvitecImport,

        ResourceTable,

        TableBackup,

        BranchCopy,
    };

    public static class ResourceInsertKinds
    {
        /// <summary>
        /// Only NotInsertable and BranchCopy return false; any other member, including new ones,
        /// falls to the default arm and returns true.
        /// </summary>
        public static bool CreatesLink(this ResourceInsertKind kind)
            => kind switch
            {
                ResourceInsertKind.NotInsertable or ResourceInsertKind.BranchCopy => false,
                _ => true
            };
    }
}
