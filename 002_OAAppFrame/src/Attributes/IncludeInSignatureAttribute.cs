using System;

namespace OAAppFrame.Attributes
{
    /// <summary>
    /// The member is part of the signed data (ReflectionHelper.ObjectToSignatureData). Overrides
    /// inherit the mark.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = true)]
    public sealed class IncludeInSignatureAttribute : Attribute
    {
    }
}
