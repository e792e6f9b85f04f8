/*
 * Records which operating systems an app supports as a flag set, defaulting to both Windows and
 * Linux, and answers compatibility questions against it. IsCompatible tests the bit for Windows or
 * Linux, GetCurrentBitDict runs it for both platforms, and DisplayString shows the mask as enum
 * text.
 */
using System.Runtime.InteropServices;

namespace ApplicationLogic.Apps
{
    [Serializable]
    public class BaseApp_OSBitmask // Needs to be a class
    {
        [Flags]
        public enum OSBitmask : int
        {
            None = 0,
            Win = 1 << 0,
            Linux = 1 << 1
        }

        public OSBitmask OS_Bitmask { get; set; } = OSBitmask.Win | OSBitmask.Linux;

        public BaseApp_OSBitmask() { }

        public string DisplayString
        {
            get
            {
                // A flags enum prints a combined value as comma-separated names, so the default
                // shows as "Win, Linux" and an empty mask as "None".
                return OS_Bitmask.ToString();
            }
        }

        public SortedDictionary<OSBitmask, bool> GetCurrentBitDict()
        {
            // The keys sort by enum value, so Win (1) always comes before Linux (2).
            SortedDictionary<OSBitmask, bool> sortList = new SortedDictionary<OSBitmask, bool>();
            bool isWindows = IsCompatible(OSPlatform.Windows);
            bool isLinux = IsCompatible(OSPlatform.Linux);

            sortList.Add(OSBitmask.Win, isWindows);
            sortList.Add(OSBitmask.Linux, isLinux);
            return sortList;
        }

        public bool IsCompatible(OSPlatform requiredOS)
        {
            // An empty bitmask is not compatible with any OS
            if (OS_Bitmask == OSBitmask.None)
                return false;

            if (requiredOS == OSPlatform.Windows)
                return (OS_Bitmask & OSBitmask.Win) == OSBitmask.Win;

            if (requiredOS == OSPlatform.Linux)
                return (OS_Bitmask & OSBitmask.Linux) == OSBitmask.Linux;

            // Any other platform, such as OSX or FreeBSD, has no bit and is reported incompatible.
            return false;
        }
    }
}
