using System;

namespace OAAppFrame.Common
{
    /// <summary>
    /// Numbers as display text, in the current culture.
    /// </summary>
    public static class StringFunctions
    {
        private static readonly string[] _SizeUnits = { "B", "KB", "MB", "GB", "TB", "PB" };
        private static readonly string[] _EngineeringPrefixes = { "", "k", "M", "G", "T", "P", "E" };

        /// <summary>
        /// A duration in seconds as hours, minutes and seconds, e.g. 11722.5 gives "3 h 15 m 22.5 s".
        /// Units above the largest non-zero one are left out; the seconds use the format, or up to
        /// three decimals when it is empty.
        /// </summary>
        public static string DurationNotation(double seconds, string format)
        {
            if (string.IsNullOrEmpty(format))
            {
                format = "0.###";
            }
            string sign = seconds < 0 ? "-" : "";
            seconds = Math.Abs(seconds);
            long hours = (long)(seconds / 3600);
            long minutes = (long)((seconds - hours * 3600) / 60);
            double rest = seconds - hours * 3600 - minutes * 60;

            string result = rest.ToString(format) + " s";
            if (hours > 0 || minutes > 0)
            {
                result = minutes + " m " + result;
            }
            if (hours > 0)
            {
                result = hours + " h " + result;
            }
            return sign + result;
        }

        /// <summary>
        /// A size in bytes with binary units, e.g. 1536 gives "1.5 KB" and 0 gives "0 B".
        /// </summary>
        public static string FileSizeNotation(long bytes)
        {
            double size = bytes;
            int unit = 0;
            while (Math.Abs(size) >= 1024 && unit < _SizeUnits.Length - 1)
            {
                size /= 1024;
                unit++;
            }
            return size.ToString("0.##") + " " + _SizeUnits[unit];
        }

        /// <summary>
        /// A number scaled by powers of 1000 with its SI prefix, the mantissa in the given format:
        /// 12345 with "0.0" gives "12.3k", 950 gives "950".
        /// </summary>
        public static string ToEngineeringNotation(double value, string format)
        {
            double mantissa = value;
            int prefix = 0;
            while (Math.Abs(mantissa) >= 1000 && prefix < _EngineeringPrefixes.Length - 1)
            {
                mantissa /= 1000;
                prefix++;
            }
            return mantissa.ToString(format) + _EngineeringPrefixes[prefix];
        }
    }
}
