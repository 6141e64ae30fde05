namespace Tortenix.Core.Captions
{
    /// <summary>
    /// The values are caption keys, not display text. They must match the JSON keys exactly,
    /// spelling included.
    /// </summary>
    public static class DefaultButtonCaptions
    {
        /// <summary>
        /// All - Default Button Text for Cancel Buttons
        /// </summary>
        public const string Cancel = "Button_Cancle";

        /// <summary>
        /// All - Default Button Text for Save/Confirm Buttons which only confirm/save.
        /// </summary>
        public const string Confirm = "Button_Confirm";

        /// <summary>
        /// All - Default Button Text for Confirm Buttons which have an controversial actions.
        /// </summary>
        public const string Next = "Button_Next";

        /// <summary>
        /// All - Default Text for Boolean Fields which can be selected for yes or no.
        /// </summary>
        public const string Yes = "Button_Yes";

        /// <summary>
        /// All - Default Text for Boolean Fields which can be selected for yes or no.
        /// </summary>
        public const string No = "Button_No";
    }
}
