/*
 * A result type with no members of its own; its constructor forwards the name, data object,
 * function name and project to BaseResult.
 */
using System;

namespace ApplicationLogic.DataObjects.Results
{
    /// <summary>
    /// A result holding a text.
    /// </summary>
    [Serializable]
    public class TextResult : BaseResult
    {
        /// <summary>
        /// Parameterless constructor, which XmlSerializer needs in order to rebuild the result.
        /// </summary>
        public TextResult()
        {
        }

        public TextResult(string name, BaseDataObject dataObject, string functionName, Project project)
            : base(name, dataObject, functionName, project)
        {
        }
    }
}
