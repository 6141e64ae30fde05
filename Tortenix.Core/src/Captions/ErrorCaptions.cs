/*
 * Provides the localization keys for error texts and the table that maps ErrorCode values to them.
 * Each key is resolved by CaptionsManager.GetText through MvxLanguageBinder against the
 * shared.json files that UIManager.LoadCaptions writes. Every key value equals its constant name
 * except Sync_Cancled. CaptionsManager.GetErrorMessage looks an ErrorCode up in ErrorCodesCaptions
 * and falls back to Error_Default, prefixed with the code name, when the code is absent. A key
 * without a translation comes back starting with "Tortenix." and is logged, so a changed key value
 * needs a matching entry in the caption data.
 */
namespace Tortenix.Core.Captions
{
    using System.Collections.Generic;
    using static Tortenix.Core.Utils.Enums;

    /// <summary>
    /// The Errors captions, that will be used to retrieve the translated text from the UiManager's <see cref="MvvmCross.Localization.IMvxTextProvider"/>.
    /// </summary>
    public static class ErrorCaptions
    {
        /// <summary>
        /// Constant name and key text differ: the key is "Error_SyncCanceled".
        /// </summary>
        public const string Sync_Cancled = "Error_SyncCanceled";

        /// <summary>
        /// Mapped from ErrorCode.NETWORK_CONNNECTION_FAILED, so the enum name and the key name
        /// differ; search by value when tracing which code shows this text.
        /// </summary>
        public const string Error_SyncNoInternetConnection = "Error_SyncNoInternetConnection";

        public const string Error_SyncCommon = "Error_SyncCommon";

        /// <summary>
        /// Mapped from ErrorCode.TASK_TIMEOUT, not from a sync-specific code.
        /// </summary>
        public const string Error_SyncTimeout = "Error_SyncTimeout";

        public const string Error_ServerCommunication = "Error_ServerCommunication";

        /// <summary>
        /// Mapped from ErrorCode.SYNC_ID_NOT_IDENTIFIED, so an unidentified sync id is reported as
        /// a licence error.
        /// </summary>
        public const string Error_SyncAppLicense = "Error_SyncAppLicense";

        public const string Error_SyncServerNotReachable = "Error_SyncServerNotReachable";

        public const string Error_SyncSyAnm = "Error_SyncSyAnm";

        public const string Error_SyncUrl = "Error_SyncUrl";

        public const string Error_SyncUser = "Error_SyncUser";

        /// <summary>
        /// Serves two paths: ErrorCode.UNDEFINED maps to it directly, and any code missing from
        /// ErrorCodesCaptions yields it with a prefix, e.g. "ErrorCode X: " followed by this text.
        /// </summary>
        public const string Error_Default = "Error_Default";

        /// <summary>
        /// This key and Error_DeleteChecklist have no entry in ErrorCodesCaptions, so
        /// GetErrorMessage never returns them; they are reached only by passing the key to GetText.
        /// </summary>
        public const string Error_ArticleLoading = "Error_ArticleLoading";

        public const string Error_DeleteChecklist = "Error_DeleteChecklist";

        public const string Error_SyncArt = "Error_SyncArt";

        public const string Error_Server = "Error_Server";

        public const string Error_Evaluation = "Error_Evaluation";

        public const string Error_BewertungssystemNull = "Error_BewertungssystemNull";

        public const string Error_WrongAppName = "Error_WrongAppName";

        public const string Error_MethodNotFound = "Error_MethodNotFound";

        public const string Error_Other = "Error_Other";

        public const string Error_Unhandled = "Error_Unhandled";

        /// <summary>
        /// Keys from here to Error_Wrong2FACode have no entry in ErrorCodesCaptions and are used by
        /// name only.
        /// </summary>
        public const string Error_DateOfExpiryTooHigh = "Error_DateOfExpiryTooHigh";

        /// <summary>
        /// Error string '2FA aborted'.
        /// </summary>
        public const string Error_2FAAborted = "Error_2FAAborted";

        /// <summary>
        /// Error string 'Wrong 2FA code'.
        /// </summary>
        public const string Error_Wrong2FACode = "Error_Wrong2FACode";

        /// <summary>
        /// Dictionary of <see cref="ErrorCode"/> relate to a resource source kay.
        /// </summary>
        public static readonly Dictionary<ErrorCode, string> ErrorCodesCaptions = new Dictionary<ErrorCode, string>
            {
                { ErrorCode.SYNC_CANCELED, Sync_Cancled },
                { ErrorCode.SYNC_ERROR, Error_SyncCommon },
                { ErrorCode.INVALID_USER, Error_SyncUser },
                { ErrorCode.INVALID_SYNC_ART, Error_SyncArt },
                { ErrorCode.INVALID_SERVER_URL, Error_SyncUrl },
                { ErrorCode.SERVER_ERROR, Error_Server },
                { ErrorCode.INVALID_EVALUATION, Error_Evaluation },
                { ErrorCode.SYNC_ID_NOT_IDENTIFIED, Error_SyncAppLicense },
                { ErrorCode.TASK_TIMEOUT, Error_SyncTimeout },
                { ErrorCode.SERVER_COMMUNICATION_ERROR, Error_ServerCommunication },
                { ErrorCode.BEWERTUNGSYSTEM_NULL, Error_BewertungssystemNull },
                { ErrorCode.NETWORK_CONNNECTION_FAILED, Error_SyncNoInternetConnection },
                { ErrorCode.UNDEFINED, Error_Default },
                { ErrorCode.SERVER_NOT_REACHABLE, Error_SyncServerNotReachable },
                { ErrorCode.SYANM_NOT_FOUND, Error_SyncSyAnm },
                { ErrorCode.APP_NAME_ERROR, Error_WrongAppName },
                { ErrorCode.METHOD_NOT_FOUND, Error_MethodNotFound },
                { ErrorCode.OTHER_ERROR, Error_Other },
                { ErrorCode.UNHANDLED_EXCEPTION, Error_Unhandled },
            };
    }
}
