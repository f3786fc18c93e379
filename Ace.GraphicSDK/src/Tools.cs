using System.Windows.Media;

namespace Ace.GraphicSDK
{
    public static class Tools
    {
        /// <summary>
        /// Returns string representation of specified color. Use this method instead of converting manually, as this instance will be
        ///     removed in the future.
        /// </summary>
        /// <param name="color"></param>
        /// <returns></returns>
        public static string ColorToString(Color color)
        {
            // Gives #AARRGGBB text, e.g. opaque black is "#FF000000", matching the defaults used
            // by the serialization classes.
            return color.ToString();
        }

        /// <summary>
        /// Interprets the specified string as a Color, defaulting to opaque black when empty.
        /// </summary>
        /// <param name="color"></param>
        /// <returns>Computed color value.</returns>
        public static Color StringToColor(string color)
        {
            // Null or empty gives opaque black; any other text that ColorConverter cannot parse
            // throws rather than falling back to black.
            if (string.IsNullOrEmpty(color))
                return Colors.Black;

            return (Color)ColorConverter.ConvertFromString(color);
        }
    }
}
