using System;
using System.Collections.Generic;

namespace ApplicationLogic.DataObjects
{
    /// <summary>
    /// The table layouts a project keeps.
    /// </summary>
    [Serializable]
    public class TableLayoutStore
    {
        public List<TableLayoutDataObject> Layouts { get; set; } = new List<TableLayoutDataObject>();
    }
}
