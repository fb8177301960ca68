// Stand-in for the SpeedRunner host's string helpers (assembly SpeedCore), written from the
// plugins' calls.
using System;
using System.Linq;

namespace taltetix.FastCode
{
    public static class FastString
    {
        public static bool IsEmpty(this string text) => string.IsNullOrEmpty(text);

        // Numbers are read in the current culture, as the plugins write them; a bad number throws.
        public static long ToLong(this string text) => long.Parse(text);

        public static uint ToUint(this string text) => uint.Parse(text);

        public static int ToInt(this string text) => int.Parse(text);

        public static double ToDouble(this string text) => double.Parse(text);

        public static string[] Split(this string text, string separator, bool removeEmptyEntries, bool trimEntries)
        {
            var entries = text.Split(new[] { separator }, StringSplitOptions.None);
            if (trimEntries)
            {
                entries = entries.Select(entry => entry.Trim()).ToArray();
            }
            return removeEmptyEntries ? entries.Where(entry => entry.Length > 0).ToArray() : entries;
        }
    }
}
