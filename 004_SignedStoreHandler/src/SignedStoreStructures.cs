using System.Xml.Serialization;

namespace SignedStoreHandler
{
    /// <summary>
    ///    Eine Datenzeile (versionierter Block) im Store.
    /// </summary>
    public enum DataBlockId
    {
        /// <summary>
        /// Explicit numbers keep each id fixed even if members are reordered. New ids should be
        /// appended after StoreMeta rather than renumbered.
        /// </summary>
        HFPv1_AELegacyFunctionSignatures     = 0,   //  HFPv1 AE-FunctionSignatures
        HFPv1_LegacyLicenseSignatures        = 1,   //  HFPv1 LegacyLicenseSignatures
        HFPv1_OALegacyAppSignatures          = 2,   //  HFPv1 OA-AppSignatures

        DORVITEC_PublicVendorKeys                 = 3,   //  öffentliche Signing-Keys des Softwarelieferanten
        DORVITEC_PublicVendorKeyInfos             = 4,   //  Infos zu öffentlichen Signing-Keys

        DORVITEC_OAVendorKeys                     = 5,   //  OA-Vendor-Keys
        DORVITEC_OAVendorKeyInfos                 = 6,   //  OA-Vendor-Keys Infos

        StoreMeta                             = 7,   //  Meta-Info des Stores selbst
    }


    public enum DataBlockType
    {
        AEFunctions = 0,
        AELicenses  = 1,
        OAApps      = 2,
    }


    /// <summary>
    ///    Wie die Nutzdatenzeile kodiert ist.
    /// </summary>
    public enum PayloadEncoding
    {
        /// <summary>
        /// Explicit values keep each encoding id fixed regardless of member order.
        /// </summary>
        Xml = 0,
        Base64 = 1,
    }
}
