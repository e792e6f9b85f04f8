using System;

namespace ApplicationLogic.ParameterSignatures
{
    /// <summary>
    /// A text parameter (TextDataObject), assigned from a command-line string as it is.
    /// </summary>
    [Serializable]
    public class TextParameterSignature : ValueListParameterSignature
    {
        public TextParameterSignature()
        {
        }
    }
}
