using System;

namespace ApplicationLogic.DataObjects
{
    /// <summary>
    /// How the project shows a result: the name it gives it.
    /// </summary>
    [Serializable]
    public class ResultLayoutDataObject : BaseDataObject
    {
        public string DisplayName { get; set; }

        public ResultLayoutDataObject()
        {
        }

        public ResultLayoutDataObject(string displayName)
        {
            DisplayName = displayName;
        }
    }
}
