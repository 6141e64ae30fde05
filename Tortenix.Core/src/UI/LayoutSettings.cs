namespace Tortenix.Core.UI
{

    /// <summary>
    /// LoginTitleColor and CellFontSize are mutable static fields, so any assignment changes them
    /// for the whole app.
    /// </summary>
    public static class LayoutSettings
    {
        /// <summary>
        /// The default value for navigation bar background color is tortenix red.
        /// </summary>
        public static readonly string NavigationBarBackgroundColor = CustomColors.TortenixRed;

        /// <summary>
        /// The default value for page title in the login view on spot is gray.
        /// </summary>
        public static string LoginTitleColor = CustomColors.TortenixGray;

        /// <summary>
        /// Gets the font class size for the list cells.
        /// </summary>
        public static double CellFontSize = 18.0;
    }
}
