using System;
using OAAppFrame.Attributes;

namespace ApplicationLogic.Scripting.ScriptTemplates
{
    /// <summary>
    /// Represents a CalculationScript: the base generator's Run over a CalculationDataProvider.
    /// </summary>
    [Serializable]
    public class CalculationScript : BaseScript
    {
        /// <summary>
        /// Constructor
        /// </summary>
        protected CalculationScript()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public CalculationScript(string name, SourceCodeLanguage language)
            : base(name, language)
        {
            GenerateSourceCode();
        }

        /// <summary>
        /// The DataProvider class for the script to create
        /// </summary>
        [ExcludeFromSignature]
        public override string DataProviderClass
        {
            get { return "CalculationDataProvider"; }
        }
    }
}
