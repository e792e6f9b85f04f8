using System;

namespace ApplicationLogic.DataObjects
{
    /// <summary>
    /// A file path as given (relative paths stay relative; scripts get them resolved through
    /// FileReferenceExpandedDataObject).
    /// </summary>
    [Serializable]
    public class FileReferenceDataObject : BaseDataObject
    {
        public FileReferenceDataObject()
        {
        }

        public FileReferenceDataObject(string path) : base(path)
        {
        }
    }
}
