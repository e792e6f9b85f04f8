namespace ApplicationLogic.ResourcePools.Entries
{
    /// <summary>
    /// Represents a parameter file inside the resource pool.
    /// </summary>
    public class ParameterResourceFile : BaseResourceFile
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ParameterResourceFile"/> class using
        /// the specified file path and the specified parent folder.
        /// </summary>
        /// <param name="file"></param>
        /// <param name="parent"></param>
        public ParameterResourceFile(string file, BaseResourceFolder parent) : base(file, parent) { }

        /// <summary>
        /// Returns the correct image key for the file.
        /// </summary>
        /// <returns></returns>
        public override string GetImageKey()
        {
            // Every parameter file shows the same "field" icon whatever its extension; InsertKind
            // is not overridden here.
            return "field";
        }
    }
}
