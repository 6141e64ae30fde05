namespace Tortenix.Core.Captions
{
    /// <summary>
    /// The available dialog captions, that will be used to retrieve the translated text from the UiManager's <see cref="MvvmCross.Localization.IMvxTextProvider"/>.
    /// </summary>
    public static class DialogCaptions
    {
        /// <summary>
        /// Text for Dialog App close: 'the app will be closed'.
        /// </summary>
        public const string Dialog_AppClosingHint = "Dialog_AppClosingHint";

        /// <summary>
        /// Text for Dialog Validate User data: 'please, validate your user data'.
        /// </summary>
        public const string Dialog_ValidateUserData = "Dialog_ValidateUserData";

        /// <summary>
        /// Text for Dialog Sync not allowed: 'history service not active'.
        /// </summary>
        public const string Dialog_SyncHistoryNotAllowed_01 = "Dialog_SyncHistoryNotAllowed_01";

        /// <summary>
        /// Text for Dialog Sync not allowed: 'history service active, but history sync for Checklists not selected'.
        /// </summary>
        public const string Dialog_SyncHistoryNotAllowed_02 = "Dialog_SyncHistoryNotAllowed_02";

        /// <summary>
        /// Text for Dialog Already Synced: 'this checklist is already synchronized'.
        /// </summary>
        public const string Dialog_ChecklistsSyncedAlready = "Dialog_ChecklistsSyncedAlready";

        /// <summary>
        /// Text for Dialog Already Synced: 'this checklist is already synchronized'.
        /// </summary>
        public const string Dialog_ChecklistsSyncedAlreadyNew = "Dialog_ChecklistsSyncedAlreadyNew";

        /// <summary>
        /// Text for Dialog Checklist NotEditable: 'the checklist cant be closed/deleted, id already synced'.
        /// </summary>
        public const string Dialog_ChecklistNotEditable_01 = "Dialog_ChecklistNotEditable_01";

        /// <summary>
        /// Text for Dialog Checklist NotEditable: 'the checklist cant be closed, id already synced'.
        /// </summary>
        public const string Dialog_ChecklistNotEditable_02 = "Dialog_ChecklistNotEditable_02";

        /// <summary>
        /// Text for Dialog Checklist Delete: 'delete this checklist'.
        /// </summary>
        public const string Dialog_DeleteChecklist = "Dialog_DeleteChecklist";

        /// <summary>
        /// Text for Dialog Article Not found: 'the article you searched for does not exist'.
        /// </summary>
        public const string Dialog_ArticleNotFound = "Dialog_ArticleNotFound";

        /// <summary>
        /// Text for Dialog Invalid Article: 'the article has to be valid'.
        /// </summary>
        public const string Dialog_ArticleNotValid = "Dialog_ArticleNotValid";

        /// <summary>
        /// Text for Dialog Article Input: 'this article is saved already'.
        /// </summary>
        public const string Dialog_ArticleInsertField = "Dialog_ArticleInsertField";

        /// <summary>
        /// Text for Dialog Article Delete: 'delete this article'.
        /// </summary>
        public const string Dialog_DeleteArticle = "Dialog_DeleteArticle";

        /// <summary>
        /// Text for Dialog Synchronization: 'to the checklists, from the apps database, will be synced in the master database, then the server will be synced with the master database'.
        /// </summary>
        public const string Dialog_SyncChecklists = "Dialog_SyncChecklists";

        /// <summary>
        /// Text for Dialog Synchronization attempt: 'last sync failed, trying to retry sync ...'.
        /// </summary>
        public const string Dialog_SyncChecklistsAttempt = "Dialog_SyncChecklistsAttempt";

        /// <summary>
        /// Text for Dialog SyncVersion not fully supported: '... offers features that are not fully supported in the mobile app and its database'.
        /// </summary>
        public const string Dialog_ServerVersionNotFullySuported = "Dialog_ServerVersionNotFullySuported";

        /// <summary>
        /// Text for Dialog Pdf Viewer not found: '... is not able to handle PDF documents'.
        /// </summary>
        public const string Dialog_PdfViewerNotFound = "Dialog_PdfViewerNotFound";

        /// <summary>
        /// Text Dialog New Server: 'You are about to sync with another server. This will delete all existing data, do you wish to continue?'.
        /// </summary>
        public const string Dialog_NewServerData = "Dialog_NewServerData";

        /// <summary>
        /// Dialog CrashFile 1. part of: '... app recovered from crash, crashes are saved ... in file'.
        /// </summary>
        public const string Dialog_CheckCrashFile1 = "Dialog_CheckCrashFile1";

        /// <summary>
        /// Dialog CrashFile 2. part of: 'please share this file with the support'.
        /// </summary>
        public const string Dialog_CheckCrashFile2 = "Dialog_CheckCrashFile2";

        /// <summary>
        /// Dialog CrashFile 3. part of: 'export of crash file ...'.
        /// </summary>
        public const string Dialog_CheckCrashFile3 = "Dialog_CheckCrashFile3";

        /// <summary>
        /// Dialog CrashFile 4. part of: 'UWP working directory: ...'.
        /// </summary>
        public const string Dialog_CheckCrashFile4 = "Dialog_CheckCrashFile4";

        /// <summary>
        /// Dialog Question: 'do you really wish to cancel? Your officer data that has still not been synced from the apps database to the master database will be lost, but your earlier synchronization of officers and checklist stays untouched'.
        /// </summary>
        public const string DialogSyncCancelQuestion = "DialogSyncCancelQuestion";

        /// <summary>
        /// Dialog Cancel Question Title of Dialog: 'cancel Synchronization'.
        /// </summary>
        public const string SyncCancleQuestionTitle = "SyncCancleQuestionTitle";

        /// <summary>
        /// Dialog Diagnosis Missing 1. part of: 'This checklist cannot be synchronized because it ... has no Diagnosis. Please go to ...".
        /// </summary>
        public const string Dialog_Diagnosis_missing = "Dialog_Diagnosis_missing";

        /// <summary>
        /// Dialog Offline Sync 1. part of: 'this checklist has been synchronized already, and it can be re-synced only directly, and not offline'.
        /// </summary>
        public const string DialogSyncOfflineAlreadyExists1 = "DialogSyncOfflineAlreadyExists1";

        /// <summary>
        /// Dialog Offline Sync 2. part of: 'during this offline re-sync the master database version of this checklist would be lost and overwritten.
        public const string DialogSyncOfflineAlreadyExists2 = "DialogSyncOfflineAlreadyExists2";

        /// <summary>
        /// Text for Dialog Info: 'info'.
        /// </summary>
        public const string Dialog_Info = "Dialog_Info";

            /// <summary>
            /// Sync progress captions.
            /// </summary>
        public static readonly string[] Dialog_SyncProgress =
        {
            "SyncDialog_01", // 'sync started'
            "SyncDialog_02", // 'officers checklists synchronisation: reading mobile database ...'
            "SyncDialog_03", // 'officers checklists synchronisation: writing to master database ...'
            "SyncDialog_04", // 'officers checklists synchronisation: reading master database ...'
            "SyncDialog_05", // 'officers checklists synchronisation: writing to server database ...'
            "SyncDialog_06", // 'officers checklists synchronisation: reading server database ...'
            "SyncDialog_07", // 'officers checklists synchronisation: deleting temporary data ...'
            "SyncDialog_08", // 'history synchronisation: reading mobile database ...'
            "SyncDialog_09", // 'history synchronisation: writing to server database ...'
            "SyncDialog_DeleteOldChecklist", // 'deleting checklists old version "
            "SyncDialog_10", // 'history synchronisation: deleting temporary data ...'
            "SyncDialog_11", // 'new servers message synchronisation ...'
            "SyncDialog_12",
            "SyncDialog_13",
            "SyncDialog_14", // 'diagnosis tree synchronisation ...'
            "SyncDialog_15",
            "SyncDialog_16", // 'synchronisation finished'
        };
    }
}
