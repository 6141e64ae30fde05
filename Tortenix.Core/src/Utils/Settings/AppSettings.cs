namespace Tortenix.Core.Utils.Settings
{
    using System;
    using Xamarin.Essentials;

    /// <summary>
    /// Stores persistent application settings.
    /// </summary>
    public static class AppSettings
    {
        /// <summary>
        /// Default customer id, also written back by SetDefaults so a reset and a fresh install
        /// read the same value.
        /// </summary>
        private static readonly string kundeDefault = "";

        /// <summary>
        /// Kept as a parseable version string so ServerVersion can always fall back to new
        /// Version(serverVersionDefault) without throwing.
        /// </summary>
        private static readonly string serverVersionDefault = "0.0.0.0";

        /// <summary>
        /// Key to store if camera is opened to take photo.
        /// </summary>
        private const string cameraOpenedKey = "cameraOpenedeKey";

        /// <summary>
        /// Key to store the count of the questions in list.
        /// </summary>
        private const string numQestionsInListKey = "numQuestionsInListKey";

        /// <summary>
        /// Key to store the vertical position of the visible questions list.
        /// </summary>
        private const string questionListPosKey = "questionListPosKey";

        /// <summary>
        /// Key to store if a question is open.
        /// </summary>
        private const string questionVisibleKey = "questionVisibleKey";

        /// <summary>
        /// Key to store if a checklist is open.
        /// </summary>
        private const string checklistVisibleKey = "checklistVisibleKey";

        /// <summary>
        /// Key to store if app goes to background, used after restart to show hidden pages.
        /// </summary>
        private const string showChecklistKey = "showChecklistKey";
        /// <summary>
        /// The stored key name differs from the constant name; changing either string orphans
        /// values already saved on devices.
        /// </summary>
        private const string showQuestion = "showSecondView";

        /// <summary>
        /// Key to store the id of the checklist which was open when app went to background.
        /// </summary>
        private const string selectedChecklistIdKey = "SecondViewId";

        /// <summary>
        /// Key to store the id of the question which was open when app went to background.
        /// </summary>
        private const string selectedQuestionIdKey = "ThirdViewId";

        /// <summary>
        /// Key to store if app was moved to the background.
        /// </summary>
        private const string movedToBackgroundKey = "MovedToBackground";

        /// <summary>
        /// Key to store if app was restarted after crash.
        /// </summary>
        private const string appRestarted = "appRestarted";

        /// <summary>
        /// Key to store the id of the last customer.
        /// </summary>
        private const string kundeKey = "kunde";

        /// <summary>
        /// Key to store the error state of the last synchronization.
        /// </summary>
        private const string syncErrorKey = "sync_erro";

        /// <summary>
        /// default value for last sync error.
        /// </summary>
        private const bool syncErrorDefault = true;

        /// <summary>
        /// Key to store the error state of the last history synchronization.
        /// </summary>
        private const string historySyncErrorKey = "history_sync_erro";

        /// <summary>
        /// Default value for history last sync error.
        /// </summary>
        private const bool historySyncErroDefault = true;

        /// <summary>
        /// Key to store if the user has been notified that the last sync completed with an error.
        /// </summary>
        private const string syncErrorUserKey = "sync_erro_user";

        /// <summary>
        /// Default value for last user notification.
        /// </summary>
        private const bool syncErrorUserDefault = true;

        /// <summary>
        /// Key to store the server url.
        /// </summary>
        private const string serverUrlKey = "server_url";

        /// <summary>
        /// Default value for the server url is empty.
        /// </summary>
        private const string serverUrlDefault = null;

        /// <summary>
        /// Key to store the server version.
        /// </summary>
        private const string serverVersionKey = "server_version";

        /// <summary>
        /// Key to store the server setting, that determines, if the app is allowed to reset its password
        /// ('PasswortZuruecksetzenErlauben').
        /// </summary>
        private const string PasswortZuruecksetzenErlaubenKey = "PasswortZuruecksetzenErlauben";

        /// <summary>
        /// Default value for PasswortZuruecksetzenErlauben key
        /// </summary>
        private const int PasswortZuruecksetzenErlaubenDefault = 0;

        /// <summary>
        /// Key to store the database version.
        /// </summary>
        private const string databaseVersionKey = "db_version";

        /// <summary>
        /// Default value for the database version is 1.
        /// </summary>
        private const double databaseVersionDefault = 1;

        /// <summary>
        /// Stores the key for insights app version.
        /// </summary>
        private const string insightsAppVersionKey = "insights_version";

        /// <summary>
        /// Default value for insights version.
        /// </summary>
        private const string insightsAppVersionDefault = "0.1.0";

        /// <summary>
        /// Key to store the ID of the current user.
        /// </summary>
        private const string currentUserKey = "current_user";

        /// <summary>
        /// Default user ID value.
        /// </summary>
        private const int currentUserDefault = -1;

        /// <summary>
        /// Key to store if database UIElements values was created in this running instance.
        /// </summary>
        private const string dbUIElementsCreatedKey = "db_ui_elemets_created";

        /// <summary>
        /// Default value for DB UIElements create state.
        /// </summary>
        private const bool dbUIElementsCreatedDefault = false;

        /// <summary>
        /// Key to store biometrik login credentials avaliable.
        /// </summary>
        private const string biometricLoginKey = "biometric_login";

        /// <summary>
        /// Default value for biometrik login state.
        /// </summary>
        private const int biometricLoginDefault = -1;

        /// <summary>
        /// Key to store biometrik login username.
        /// </summary>
        private const string biometricUsernameKey = "biometric_username";

        /// <summary>
        /// Key to store biometrik login password.
        /// </summary>
        private const string biometricPasswordKey = "biometric_password";

        /// <summary>
        /// Gets or sets the id of the last saved customer.
        /// </summary>
        /// <value>
        /// The customer identifier.
        /// </value>
        public static string Kunde
        {
            get
            {
                // Preferences.Get returns the default only when the key was never set, so an
                // explicitly stored empty string is returned as is.
                return Preferences.Get(kundeKey, kundeDefault);
            }

            set
            {
                Preferences.Set(kundeKey, value);
            }
        }

        /// <summary>
        /// Gets the state of the last synchronization.
        /// </summary>
        /// <value>
        /// True if it is completed successful and no error has occurred, false if an error has occurred.
        /// </value>
        public static bool LastSyncCompleted
        {
            get
            {
                // A missing key counts as a completed sync, so a fresh install shows no sync
                // error; syncErrorDefault holds the same value but is not read here.
                return Preferences.Get(syncErrorKey, true);
            }

            set
            {
                // The flag is stored before the notification state is reset, so a reader that sees
                // UserNotifiedLastSyncFailed false also finds the failure recorded.
                Preferences.Set(syncErrorKey, value);
                // Only a failure clears the notification flag; setting true leaves it untouched,
                // so a pending notice survives a later successful sync until acknowledged.
                if (!value)
                {
                    // if a new sync error occured, the user should be notified
                    UserNotifiedLastSyncFailed = false;
                }
            }
        }

        /// <summary>
        /// Gets the state of the last history synchronization.
        /// </summary>
        /// <value>
        /// True if it is completed successful and no error has occurred, false if an error has occurred.
        /// </value>
        public static bool LastHistorySyncCompleted
        {
            get
            {
                // A missing key is read as success, matching historySyncErroDefault.
                return Preferences.Get(historySyncErrorKey, true);
            }

            set
            {
                Preferences.Set(historySyncErrorKey, value);
            }
        }

        /// <summary>
        /// Gets the state of the user notification of the last synchronization error.
        /// </summary>
        /// <value>
        /// True if no error has occurred or the user has been notified about the last error.
        /// </value>
        public static bool UserNotifiedLastSyncFailed
        {
            get
            {
                // Defaults to true so that no notice is pending until LastSyncCompleted is set to
                // false.
                return Preferences.Get(syncErrorUserKey, true);
            }

            set
            {
                Preferences.Set(syncErrorUserKey, value);
            }
        }

        /// <summary>
        /// Gets the local database version.
        /// </summary>
        /// <value>
        /// The database version.
        /// </value>
        public static double DatabaseVersion
        {
            get
            {
                // Stored as double; a value of 1 means no migration recorded yet.
                return Preferences.Get(databaseVersionKey, databaseVersionDefault);
            }

            set
            {
                Preferences.Set(databaseVersionKey, value);
            }
        }

        /// <summary>
        /// Settings for insights app version
        /// </summary>
        public static string InsightsAppVersion
        {
            get
            {
                return Preferences.Get(insightsAppVersionKey, insightsAppVersionDefault);
            }

            set
            {
                Preferences.Set(insightsAppVersionKey, value);
            }
        }

        /// <summary>
        /// Gets the server URL.
        /// </summary>
        /// <value>
        /// The server URL.
        /// </value>
        public static string ServerUrl
        {
            get
            {
                // Returns null until a URL is stored; callers must handle null.
                return Preferences.Get(serverUrlKey, serverUrlDefault);
            }

            set
            {
                Preferences.Set(serverUrlKey, value);
            }
        }

        /// <summary>
        /// Gets the remote server tortenix version.
        /// </summary>
        /// <value>
        /// The server version.
        /// </value>
        public static Version ServerVersion
        {
            get
            {
                if (Version.TryParse(Preferences.Get(serverVersionKey, serverVersionDefault), out Version stringVal))
                {
                    return stringVal;
                }
                else
                {
                    return new Version(serverVersionDefault);
                }
            }

            set
            {
                // Stored as text; a null value throws here before anything is written.
                Preferences.Set(serverVersionKey, value.ToString());
            }
        }

        /// <summary>
        /// Gets the server setting that determines, if the user is allowed to reset his
        /// password via application.
        /// </summary>
        /// <value>
        /// The app config setting value of 'PasswortZuruecksetzenErlauben'.
        /// </value>
        public static int PasswortZuruecksetzenErlauben
        {
            get
            {
                // Integer flag from the server app config; 0 is used until the server value is
                // stored.
                return Preferences.Get(PasswortZuruecksetzenErlaubenKey, PasswortZuruecksetzenErlaubenDefault);
            }

            set
            {
                Preferences.Set(PasswortZuruecksetzenErlaubenKey, value);
            }
        }

        /// <summary>
        /// Gets or sets current user identifier.
        /// </summary>
        /// <value>
        /// The identifier of the current user.
        /// </value>
        public static int CurrentUserID
        {
            get
            {
                // -1 means no user is logged in or stored.
                return Preferences.Get(currentUserKey, currentUserDefault);
            }

            set
            {
                Preferences.Set(currentUserKey, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether database UIElements values was created
        /// in the current instance.
        /// </summary>
        /// <value>
        /// True if data was created, false if it does not.
        /// </value>
        public static bool DBUIElementsCreated
        {
            get
            {
                return Preferences.Get(dbUIElementsCreatedKey, dbUIElementsCreatedDefault);
            }

            set
            {
                Preferences.Set(dbUIElementsCreatedKey, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether biometrik login state is possible or not.
        /// </summary>
        /// <value>
        /// True if submited credentials stored to localStorage, false if not.
        /// </value>
        public static int BiometricLogin
        {
            get
            {
                // Integer state with -1 when nothing was stored; the doc's true/false wording does
                // not match the int values.
                return Preferences.Get(biometricLoginKey, biometricLoginDefault);
            }

            set
            {
                Preferences.Set(biometricLoginKey, value);
            }
        }

        /// <summary>
        /// Gets or sets biometrik login username.
        /// </summary>
        /// <value>
        /// Username as string or empty string if state not biometric login.
        /// </value>
        public static string BiometricUsername
        {
            get
            {
                // Blocks on the async secure storage call; calling this on a thread whose context
                // the awaited task needs can deadlock.
                return SecureStorage.GetAsync(biometricUsernameKey).Result;
            }

            set
            {
                // Waits synchronously so the credential is persisted before the setter returns; a
                // storage failure surfaces as an AggregateException.
                SecureStorage.SetAsync(biometricUsernameKey, value).Wait();
            }
        }

        /// <summary>
        /// Gets or sets biometrik login password.
        /// </summary>
        /// <value>
        /// Password as string or empty string if state not biometric login.
        /// </value>
        public static string BiometricPassword
        {
            get
            {
                // Same blocking read as BiometricUsername.
                return SecureStorage.GetAsync(biometricPasswordKey).Result;
            }

            set
            {
                // Same blocking write as BiometricUsername.
                SecureStorage.SetAsync(biometricPasswordKey, value).Wait();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether camera is open.
        /// </summary>
        /// <value>
        /// true if camera is open; otherwise, false.
        /// </value>
        public static bool CameraOpened
        {
            get
            {
                return Preferences.Get(cameraOpenedKey, false);
            }

            set
            {
                Preferences.Set(cameraOpenedKey, value);
            }
        }

        /// <summary>
        /// Gets or sets the number of questions in the not hidden checklists.
        /// </summary>
        /// <value>
        /// Count of the questions in all not hidden checklists.
        /// </value>
        public static int NumQuestionsInList
        {
            get
            {
                return Preferences.Get(numQestionsInListKey, 0);
            }

            set
            {
                Preferences.Set(numQestionsInListKey, value);
            }
        }

        /// <summary>
        /// Gets or sets the vertical position of the questions list.
        /// </summary>
        /// <value>
        /// Vertical position within a ListView where the detail view opened.
        /// </value>
        public static int QuestionListYPos
        {
            get
            {
                return Preferences.Get(questionListPosKey, 0);
            }

            set
            {
                Preferences.Set(questionListPosKey, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a question is open.
        /// </summary>
        /// <value>
        /// true if question is visible; otherwise, false.
        /// </value>
        public static bool QuestionVisible
        {
            get
            {
                return Preferences.Get(questionVisibleKey, false);
            }

            set
            {
                Preferences.Set(questionVisibleKey, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether checklist is open.
        /// </summary>
        /// <value>
        /// true if checklist is visible; otherwise, false.
        /// </value>
        public static bool ChecklistVisible
        {
            get
            {
                return Preferences.Get(checklistVisibleKey, false);
            }

            set
            {
                Preferences.Set(checklistVisibleKey, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the application is in the background.
        /// </summary>
        /// <value>true if the application navigates to background; otherwise, false.
        /// </value>
        public static bool MovedToBrackground
        {
            get
            {
                return Preferences.Get(movedToBackgroundKey, false);
            }

            set
            {
                Preferences.Set(movedToBackgroundKey, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the application was restarted.
        /// </summary>
        /// <value>true if the application restarted; otherwise, false.
        /// </value>
        public static bool AppRestarted
        {
            get
            {
                return Preferences.Get(appRestarted, false);
            }

            set
            {
                Preferences.Set(appRestarted, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the detail view was visible.
        /// </summary>
        /// <value>true if detail view visible; otherwise, false.
        /// </value>
        public static bool ShowQuestion
        {
            get
            {
                return Preferences.Get(showQuestion, false);
            }

            set
            {
                Preferences.Set(showQuestion, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the master view was visible.
        /// </summary>
        /// <value>true if master view visible; otherwise, false.
        /// </value>
        public static bool ShowChecklist
        {
            get
            {
                return Preferences.Get(showChecklistKey, false);
            }

            set
            {
                Preferences.Set(showChecklistKey, value);
            }
        }

        /// <summary>
        /// Gets or sets the ID of the selected checklist.
        /// </summary>
        /// <value>The ID of the selected checklist.
        /// </value>
        public static int SelectedChecklistId
        {
            get
            {
                // -1 means no checklist was open when the app went to background.
                return Preferences.Get(selectedChecklistIdKey, -1);
            }

            set
            {
                Preferences.Set(selectedChecklistIdKey, value);
            }
        }

        /// <summary>
        /// Gets or sets the ID of the selected question.
        /// </summary>
        /// <value>The ID of the selected question.
        /// </value>
        public static int SelectedQuestionId
        {
            get
            {
                // -1 means no question was open when the app went to background.
                return Preferences.Get(selectedQuestionIdKey, -1);
            }

            set
            {
                Preferences.Set(selectedQuestionIdKey, value);
            }
        }

        /// <summary>
        /// Sets all settings to their default values.
        /// </summary>
        public static void SetDefaults()
        {
            // Biometric credentials in SecureStorage and BiometricLogin are not reset here.
            Kunde = kundeDefault;
            // LastSyncCompleted is set before UserNotifiedLastSyncFailed; since true does not
            // touch the notification flag, the order only matters if these values change.
            LastSyncCompleted = true;
            LastHistorySyncCompleted = true;
            UserNotifiedLastSyncFailed = true;
            DatabaseVersion = databaseVersionDefault;
            InsightsAppVersion = insightsAppVersionDefault;
            // Stores null, matching serverUrlDefault.
            ServerUrl = null;
            ServerVersion = new Version(serverVersionDefault);
            PasswortZuruecksetzenErlauben = PasswortZuruecksetzenErlaubenDefault;
            CurrentUserID = currentUserDefault;
            DBUIElementsCreated = dbUIElementsCreatedDefault;
            CameraOpened = false;
            NumQuestionsInList = 0;
            QuestionListYPos = 0;
            QuestionVisible = false;
            ChecklistVisible = false;
            MovedToBrackground = false;
            AppRestarted = false;
            ShowQuestion = false;
            ShowChecklist = false;
            SelectedChecklistId = -1;
            SelectedQuestionId = -1;
        }
    }
}
