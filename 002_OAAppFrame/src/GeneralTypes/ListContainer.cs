using System;
using System.Collections.Generic;

namespace OAAppFrame.GeneralTypes
{
    /// <summary>
    /// A list kept as one value (e.g. a list parameter in a history) that XmlSerializer writes.
    /// </summary>
    [Serializable]
    public class ListContainer<T>
    {
        public List<T> Items = new List<T>();
    }
}
