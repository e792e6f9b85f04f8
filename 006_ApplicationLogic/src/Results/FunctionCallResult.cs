using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ApplicationLogic.Results
{
    public class FunctionCallResult
    {
    }
}
