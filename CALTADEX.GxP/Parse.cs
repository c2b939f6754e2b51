using System.Globalization;

namespace CALTADEX.f
{
    public static class Parse
    {
        /// <summary>
        /// The text as a 32-bit integer, or fallback when it is not one.
        /// </summary>
        public static int int_32(string text, int fallback)
        {
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : fallback;
        }
    }
}
