/*
 * A result type that adds nothing to BaseResult; its constructor passes the name, data object,
 * producing function and project straight to the base.
 */
using System;

namespace ApplicationLogic.DataObjects.Results
{
    /// <summary>
    /// A result holding a file reference.
    /// </summary>
    [Serializable]
    public class FileReferenceResult : BaseResult
    {
        /// <summary>
        /// Public parameterless constructor, which XmlSerializer needs in order to rebuild the
        /// result.
        /// </summary>
        public FileReferenceResult()
        {
        }

        public FileReferenceResult(string name, BaseDataObject dataObject, string functionName, Project project)
            : base(name, dataObject, functionName, project)
        {
        }
    }
}
