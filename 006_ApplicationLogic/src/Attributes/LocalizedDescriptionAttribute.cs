using System.ComponentModel;

namespace ApplicationLogic.Attributes
{
    /// <summary>
    /// Used to display the correct display value for properties inside the <see cref="PropertyGrid"></see>.
    /// Retrieves the correct value from the active language file.
    /// </summary>
    public class LocalizedDescriptionAttribute : DescriptionAttribute
    {
        /// <summary>
        /// Gets or sets the name of the field in the active language file.
        /// </summary>
        /// <value>
        /// The name of the field.
        /// </value>
        public string FieldName { get; set; }

        /// <summary>
        /// Null when built with the single-argument constructor, in which case the text is returned
        /// unformatted.
        /// </summary>
        private readonly object[] _args;

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalizedDescriptionAttribute" /> class.
        /// </summary>
        /// <param name="fieldName">Name of the field.</param>
        public LocalizedDescriptionAttribute(string fieldName)
        {
            FieldName = fieldName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalizedDescriptionAttribute" /> class.
        /// </summary>
        /// <param name="fieldName">Name of the field.</param>
        /// <param name="args">Format arguments.</param>
        public LocalizedDescriptionAttribute(string fieldName, params object[] args)
            : this(fieldName)
        {
            // A params call with no extra arguments yields an empty array, which Description
            // treats the same as no arguments.
            _args = args;
        }

        /// <summary>
        /// Gets the localized description from the active language file.
        /// </summary>
        /// <value>
        /// The localized description.
        /// </value>
        public override string Description
        {
            // Looked up on every read, so a language change shows without recreating the
            // attribute. A FieldName with no public field of that name makes GetField return null
            // and the getter throw.
            get
            {
                // Formats only when arguments exist, so braces in texts used without arguments are
                // kept literally.
                if (_args != null && _args.Length > 0)
                    return string.Format(
                        Application.LanguageHandler.AllText.Properties.Description.GetType().GetField(FieldName)
                            .GetValue(Application.LanguageHandler.AllText.Properties.Description).ToString(), _args);
                else
                    return Application.LanguageHandler.AllText.Properties.Description.GetType().GetField(FieldName)
                        .GetValue(Application.LanguageHandler.AllText.Properties.Description).ToString();
            }
        }
    }
}
