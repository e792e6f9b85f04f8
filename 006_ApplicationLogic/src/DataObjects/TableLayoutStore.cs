using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ApplicationLogic.DataObjects
{
    public class TableLayoutStore
    {
    }
}
