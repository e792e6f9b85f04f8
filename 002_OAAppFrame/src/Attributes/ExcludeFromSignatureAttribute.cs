using System;

namespace OAAppFrame.Attributes
{
    /// <summary>
    /// The member is left out of the signed data even where it, or the member it overrides, is
    /// marked IncludeInSignature.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = true)]
    public sealed class ExcludeFromSignatureAttribute : Attribute
    {
    }
}
