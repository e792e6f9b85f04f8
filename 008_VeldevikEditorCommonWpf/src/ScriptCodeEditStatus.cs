namespace Veldevik.Editor.Common.Wpf
{
    /// <summary>
    /// Represents status of the script document.
    /// </summary>
    public class ScriptCodeEditStatus
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptCodeEditStatus"/>
        /// class.
        /// </summary>
        /// <param name="position">Position string.</param>
        /// <param name="modified">Modified string.</param>
        /// <param name="overwrite">Overwrite string.</param>
        public ScriptCodeEditStatus(string position, string modified, string overwrite)
        {
            // These carry the same three texts as StatusText. The modified slot holds the
            // read-only text when the source is read-only. Each slot is an empty string when its
            // flag is off.
            Position = position;
            Modified = modified;
            Overwrite = overwrite;
        }

        /// <summary>
        /// Gets current position.
        /// </summary>
        /// <value>
        /// The position.
        /// </value>
        public string Position { get; }

        /// <summary>
        /// Gets modification status.
        /// </summary>
        /// <value>
        /// The modified.
        /// </value>
        public string Modified { get; }

        /// <summary>
        /// Gets overwrite mode setting.
        /// </summary>
        /// <value>
        /// The overwrite.
        /// </value>
        public string Overwrite { get; }
    }
}
