using dorlaVik;
using System;

namespace ApplicationLogic.Licensing
{
  /// <summary>
  /// Allows to create signatures with a vendor-key.
  /// </summary>
  public class VendorKeyContainer
  {
    private readonly VendorKey _vendorKey;

    internal VendorKeyContainer(VendorKey vendorKey)
    {
      // Null is rejected here, so KeyGuid, Owner and Sign always work on a key.
      _vendorKey = vendorKey ?? throw new ArgumentNullException(nameof(vendorKey));
    }

    internal Guid KeyGuid => _vendorKey.Guid;
    internal OwnerKeyInfo Owner => _vendorKey.Owner;

    /// <summary>
    /// Signs the given data.
    /// </summary>
    internal string Sign(string data)
    {
      return _vendorKey.CreateSignature(data);
    }
  }
}
