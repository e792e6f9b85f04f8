using System;

namespace ApplicationLogic.DataObjects
{
    /// <summary>
    /// A file path as given (relative paths stay relative to the project).
    /// </summary>
    [Serializable]
    public class FileReferenceDataObject : BaseDataObject
    {
        public FileReferenceDataObject()
        {
        }
    }
}
