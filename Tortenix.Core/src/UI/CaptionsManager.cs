namespace Tortenix.Core.UI
{
    using MvvmCross;
    using MvvmCross.Localization;
    using Tortenix.Core.Captions;
    using Tortenix.Core.Services.Interfaces;
    using static Tortenix.Core.Utils.Enums;

    public class CaptionsManager
    {
        /// <summary>
        /// Gets the one and only instance of this class with a thread save implementation.
        /// </summary>
        public static CaptionsManager Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new CaptionsManager();
                        }
                    }
                }

                return instance;
            }
        }

        private static volatile CaptionsManager instance = null;
        private static readonly object syncRoot = new object();

        /// <summary>
        /// Returns the localized test from a key that is used in our captions class.
        /// </summary>
        /// <param name="key">Generic strings are stored in <see cref="ErrorCaptions"/> and <see cref="DialogCaptions"/></param>
        /// <returns>Captions from the shared.json file that belongs to the current siprache.</returns>
        public string GetText(string key)
        {
            // Returned as is if the lookup yields an empty string.
            string text = string.Empty;
            try
            {
                // Binds to namespace "Tortenix" and type "shared", which resolves against the
                // shared.json files written by UIManager.LoadCaptions.
                text = new MvxLanguageBinder("Tortenix", "shared").GetText(key);
            }
            catch (System.Exception)
            {
                // On any lookup failure the text provider is rebuilt for the session culture and
                // the lookup is retried once; a second failure propagates to the caller.
                UIManager.Instance.ReinitTextProvider(Mvx.IoCProvider.Resolve<ISessionService>().GetCurrentCultureKey());
                text = new MvxLanguageBinder("Tortenix", "shared").GetText(key);
            }

            // A result starting with "Tortenix." is treated as a missing translation and logged, but
            // still returned so the UI shows the key path rather than nothing.
            if (text.StartsWith("Tortenix."))
            {
                Mvx.IoCProvider.Resolve<IExceptionHandler>().LogInfo("String nicht lokalisierbar", key + " " + text);
            }

            return text;
        }

        /// <summary>
        /// A private constructor to avoid creation of multiple instances of the singleton.
        /// </summary>
        private CaptionsManager()
        {
        }

        public string GetErrorMessage(ErrorCode errorCode)
        {
            // Keys missing from ErrorCodesCaptions fall back to the default text prefixed with the
            // code name, e.g. "ErrorCode TASK_TIMEOUT: ..." if that entry were absent.
            string msg = string.Empty;

            if (ErrorCaptions.ErrorCodesCaptions.ContainsKey(errorCode))
            {
                msg = this.GetText(ErrorCaptions.ErrorCodesCaptions[errorCode]);
            }
            else
            {
                msg = "ErrorCode " + errorCode.ToString() + ": " + GetText(ErrorCaptions.Error_Default);
            }

            return msg;
        }
    }
}
