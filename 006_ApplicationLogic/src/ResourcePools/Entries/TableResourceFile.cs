namespace ApplicationLogic.ResourcePools.Entries
{
    /// <summary>
    /// Represents a table file inside the resource pool.
    /// </summary>
    public class TableResourceFile : BaseResourceFile
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TableResourceFile"/> class using
        /// the specified file path and the specified parent folder.
        /// </summary>
        /// <param name="file"></param>
        /// <param name="parent"></param>
        public TableResourceFile(string file, BaseResourceFolder parent) : base(file, parent) { }

        /// <summary>
        /// Returns the correct image key for the file.
        /// </summary>
        /// <returns></returns>
        public override string GetImageKey()
        {
            // Always the table icon; every insert of one is a TableBackup, which CreatesLink
            // reports as creating a link.
            return "table";
        }

        /// <summary>
        /// Gets the insert behavior for the resource.
        /// </summary>
        public override ResourceInsertKind InsertKind => ResourceInsertKind.TableBackup;
    }
}
