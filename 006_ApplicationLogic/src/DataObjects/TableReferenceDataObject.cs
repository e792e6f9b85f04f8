using System;
using System.Xml.Serialization;

namespace ApplicationLogic.DataObjects
{
    /// <summary>
    /// Names a table of the project's database (the value is the table's name).
    /// </summary>
    [Serializable]
    public class TableReferenceDataObject : BaseDataObject
    {
        [XmlIgnore]
        public string TableName
        {
            get => Value as string;
            set => Value = value;
        }

        public TableReferenceDataObject()
        {
        }

        public TableReferenceDataObject(string tableName) : base(tableName)
        {
        }
    }
}
