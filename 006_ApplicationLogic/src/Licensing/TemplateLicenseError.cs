using System;

namespace ApplicationLogic.Licensing;

/// <summary>
/// Flags that can occur when validating a <see cref="TemplateLicense"/>.
/// </summary>
[Flags]
public enum TemplateLicenseError
{
    /// <summary>
    /// Powers of two so errors combine, e.g. Expired | InvalidSignature is 5.
    /// </summary>
    None = 0,
    Expired = 1,
    UsernameNotFound = 2,
    InvalidSignature = 4,
    BindingCheckFailed = 8
}
