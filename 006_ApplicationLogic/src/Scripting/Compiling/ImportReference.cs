using System;
using OAAppFrame.Attributes;

namespace ApplicationLogic.Scripting.Compiling
{
    /// <summary>
    /// A namespace a script imports (a using / Imports line of its source).
    /// </summary>
    [Serializable]
    public class ImportReference
    {
        [IncludeInSignature]
        public string Namespace { get; set; }

        public ImportReference()
        {
        }

        public ImportReference(string nameSpace)
        {
            Namespace = nameSpace;
        }
    }
}
