using System.ComponentModel;

namespace ApplicationLogic.Attributes
{
    /// <summary>
    /// Used to display the correct display name value for properties inside the <see cref="PropertyGrid"></see>.
    /// Retrieves the correct value from the active language file.
    /// </summary>
    public class LocalizedDisplayNameAttribute : DisplayNameAttribute
    {
        /// <summary>
        /// Gets or sets the name of the field in the active language file.
        /// </summary>
        /// <value>
        /// The name of the field.
        /// </value>
        public string FieldName { get; set; }

        /// <summary>
        /// Null when built with the single-argument constructor, in which case the name is returned
        /// unformatted.
        /// </summary>
        private readonly object[] _args;

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalizedDisplayNameAttribute" /> class.
        /// </summary>
        /// <param name="fieldName">Name of the field.</param>
        public LocalizedDisplayNameAttribute(string fieldName)
        {
            FieldName = fieldName;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalizedDisplayNameAttribute" /> class.
        /// </summary>
        /// <param name="fieldName">Name of the field.</param>
        /// <param name="args">Format args.</param>
        public LocalizedDisplayNameAttribute(string fieldName, params object[] args)
            : this(fieldName)
        {
            // A params call with no extra arguments yields an empty array, which DisplayName
            // treats the same as no arguments.
            _args = args;
        }

        /// <summary>
        /// Gets the localized display name from the active language file.
        /// </summary>
        /// <value>
        /// The localized display name.
        /// </value>
        public override string DisplayName
        {
            // Resolved on each read through reflection on the current language object, so
            // switching language needs no new attribute. A missing field name makes GetField
            // return null and this getter throw.
            get
            {
                // string.Format runs only with arguments, so braces in plain captions are never
                // parsed as placeholders.
                if (_args != null && _args.Length > 0)
                    return string.Format(
                        Application.LanguageHandler.AllText.Properties.DisplayName.GetType().GetField(FieldName)
                            .GetValue(Application.LanguageHandler.AllText.Properties.DisplayName).ToString(), _args);
                else
                    return Application.LanguageHandler.AllText.Properties.DisplayName.GetType().GetField(FieldName)
                        .GetValue(Application.LanguageHandler.AllText.Properties.DisplayName).ToString();
            }
        }
    }
}
