using System;

namespace ApplicationLogic.DataObjects
{
    /// <summary>
    /// Names a table of the project's database.
    /// </summary>
    [Serializable]
    public class TableReferenceDataObject : BaseDataObject
    {
        public string TableName { get; set; }

        public TableReferenceDataObject()
        {
        }

        public TableReferenceDataObject(string tableName)
        {
            TableName = tableName;
        }
    }
}
