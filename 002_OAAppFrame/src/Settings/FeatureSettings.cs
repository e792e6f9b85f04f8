using System;

namespace OAAppFrame.Settings
{
    /// <summary>
    /// The feature set (bundle) of the user, saved as XML; the callers use no single feature yet.
    /// </summary>
    [Serializable]
    public class FeatureSettings
    {
    }
}
