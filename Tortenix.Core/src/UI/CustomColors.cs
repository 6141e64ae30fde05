namespace Tortenix.Core.UI
{
    /// <summary>
    /// Hex strings in #rrggbb form for use as platform color values.
    /// </summary>
    public static class CustomColors
    {
        /// <summary>
        /// Corporate design color in hex.
        /// </summary>
        public static readonly string TortenixRed = "#d01d1b";

        /// <summary>
        /// Corporate design color in hex.
        /// </summary>
        public static readonly string TortenixGray = "#a19f96";
    }
}
