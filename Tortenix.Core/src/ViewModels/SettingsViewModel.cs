/*
 * Backs a settings screen for the interface language, the data language and biometric login. The
 * constructor captures the current language IDs from the model's syAnm record and starts an
 * asynchronous biometric check. UpdateData then builds the two picker lists and selects the
 * entries that match the stored IDs. The picker index setters write the chosen SK ID straight into
 * Model.syAnm, and nothing is written to the database until a back press. At that point the IDs
 * are compared with the captured ones; if either changed, the record is saved, the session's
 * content language is switched and the captions are reloaded. Toggling biometric login writes the
 * flag and credentials to AppSettings immediately.
 */
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Navigation;
using Plugin.Fingerprint;
using Tortenix.Core.ApplicationObjects;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Models;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.UI;
using Tortenix.Core.Utils;
using Tortenix.Core.Utils.Settings;


namespace Tortenix.Core.ViewModels
{
    public class SettingsViewModel : BaseTortenixViewModel<SettingsModel, object>
    {
        #region fields
        readonly IMvxNavigationService _navigationService;

        #region Language definitions
        /// <summary>
        /// Language IDs captured at construction and refreshed after saving; OnBackPressed compares
        /// the model against them to decide whether anything must be saved.
        /// </summary>
        int oldSprache;
        int oldSpracheDaten;
        /// <summary>
        /// The SK entries without IstSystem; it is assigned only in CreateDescriptionLists, so
        /// SelectedLanguageDataIndex relies on UpdateData having run first.
        /// </summary>
        List<SK> lstLanguageData;
        bool biometricLogin;
        bool isBiometricLoginVisible;
        bool languageChanged;
        string selectedLanguage;
        int selectedLanguageIndex;
        List<string> languageDescriptions;
        string selectedLanguageData;
        int selectedLanguageDataIndex;
        List<string> languageDataDescriptions;
        #endregion
        #endregion

        #region Properties
        public bool BiometricLogin
        {
            get { return biometricLogin; }
            set
            {
                if (biometricLogin != value)
                {
                    biometricLogin = value;
                    // User toggles go through here, so the new state is persisted before the
                    // change is announced; SetupBiometrie writes the field directly to bypass
                    // this.
                    OnBiometricLogin();
                    RaisePropertyChanged(() => BiometricLogin);
                }
            }
        }
        public bool IsBiometricLoginVisible
        {
            get { return isBiometricLoginVisible; }
            set
            {
                if (isBiometricLoginVisible != value)
                {
                    isBiometricLoginVisible = value;
                    RaisePropertyChanged(() => IsBiometricLoginVisible);
                }
            }
        }

        public bool LanguageChanged
        {
            get { return languageChanged; }
            set { if (languageChanged != value) { languageChanged = value; RaisePropertyChanged(() => LanguageChanged); } }
        }

        #region Texts
        public string NavigationBarTitle => GetText("SettingsView_NavigationBarTitle");
        public string BiometricLoginTitle => GetText("LoginView_TitleBiometryQuestion");

        public string SelectedLanguageTitle => GetText("SettingsView_SelectedLanguage") + ":";
        public string SelectedLanguage { get { return selectedLanguage; } set { selectedLanguage = value; RaisePropertyChanged(() => SelectedLanguage); } }
        public int SelectedLanguageIndex
        {
            get { return selectedLanguageIndex; }
            set
            {
                // Out-of-range indexes are ignored, but the notification is still raised so the
                // view re-reads the unchanged index.
                if (value >= 0 && value < Model.SKList.Count)
                {
                    selectedLanguageIndex = value;
                    SK currentValue = Model.SKList[selectedLanguageIndex];
                    // Only the model changes here; the database is written later by SaveData from
                    // OnBackPressed.
                    Model.syAnm.IDSprache = currentValue.ID;
                    SelectedLanguage = currentValue.Sprache;
                }
                RaisePropertyChanged(() => SelectedLanguageIndex);
            }
        }

        public List<string> LanguageDescriptions { get { return languageDescriptions; } set { languageDescriptions = value; RaisePropertyChanged(() => LanguageDescriptions); } }

        public string SelectedLanguageDataTitle => GetText("SettingsView_SelectedLanguageData") + ":";
        public string SelectedLanguageData { get { return selectedLanguageData; } set { selectedLanguageData = value; RaisePropertyChanged(() => SelectedLanguageData); } }
        public int SelectedLanguageDataIndex
        {
            get { return selectedLanguageDataIndex; }
            set
            {
                // The index refers to lstLanguageData, not Model.SKList: with SKList IDs 3, 5, 7
                // and 3 flagged IstSystem, lstLanguageData holds 5, 7 and index 1 selects ID 7.
                if (value >= 0 && value < lstLanguageData.Count)
                {
                    selectedLanguageDataIndex = value;
                    SK currentValue = lstLanguageData[selectedLanguageDataIndex];
                    Model.syAnm.IDSpracheDaten = currentValue.ID;
                    SelectedLanguageData = currentValue.Sprache;
                }
                RaisePropertyChanged(() => SelectedLanguageDataIndex);
            }
        }

        public List<string> LanguageDataDescriptions { get { return languageDataDescriptions; } set { languageDataDescriptions = value; RaisePropertyChanged(() => LanguageDataDescriptions); } }

        #endregion
        #endregion

        public SettingsViewModel(IMvxNavigationService navigationService)
        {
            this._navigationService = navigationService;
            Model = DataService.CreateSettingsModel();
            LoadingCaption = GetText("SettingsView_Loading");

            #region Initialize Language
            //Speichere die alten Werte für die Sprache und Datensprache
            this.oldSprache = Model.syAnm.IDSprache;
            this.oldSpracheDaten = Model.syAnm.IDSpracheDaten;
            #endregion

            // Not awaited, so the constructor returns before the availability check finishes, and
            // the biometric properties update when it completes.
            SetupBiometrie();
        }

        #region private Voids
        async void SetupBiometrie()
        {
            IsBiometricLoginVisible = await CrossFingerprint.Current.IsAvailableAsync(true);
            if (AppSettings.BiometricLogin == 1)
            {
                // The field is set instead of the property so OnBiometricLogin does not run and
                // rewrite the stored credentials; the notification below refreshes the view. Only
                // the stored value 1 counts as enabled.
                biometricLogin = true;
            }
            else
            {
                biometricLogin = false;
            }
            RaisePropertyChanged(() => BiometricLogin);
        }

        void OnBiometricLogin()
        {
            try
            {
                // Enabling copies the current local user's name and password into AppSettings;
                // disabling sets the flag to 0 and clears both to empty strings.
                if (BiometricLogin)
                {
                    AppSettings.BiometricLogin = 1;
                    AppSettings.BiometricUsername = Mvx.IoCProvider.Resolve<ISessionService>().CurrentLocalUser.Name;
                    AppSettings.BiometricPassword = Mvx.IoCProvider.Resolve<ISessionService>().CurrentLocalUser.Password;
                }
                else
                {
                    AppSettings.BiometricLogin = 0;
                    AppSettings.BiometricUsername = "";
                    AppSettings.BiometricPassword = "";
                }
            }
            catch (System.Exception ex)
            {
                // Failures are recorded in taskResult instead of escaping from the property
                // setter.
                taskResult.SetError(Utils.Enums.ErrorCode.OTHER_ERROR, ex);
            }
        }
        #endregion

        #region Events

        #region UpdateData
        /// <summary>
        /// Aktualisiert die Ansicht
        /// </summary>
        public override void UpdateData()
        {
            // The picker lists are built before base.UpdateData runs.
            CreateDescriptionLists();
            base.UpdateData();
        }

        private void CreateDescriptionLists()
        {
            int j = 0;
            List<string> tmpSList = new List<string>();
            for (j = 0; j < Model.SKList.Count; j++)
            {
                SK tmpItem = Model.SKList[j];
                // Setting the index inside the loop writes the same ID back into Model.syAnm and
                // updates SelectedLanguage; if no entry matches, the index keeps its previous
                // value.
                if (tmpItem.ID == Model.syAnm.IDSprache)
                {
                    this.SelectedLanguageIndex = j;
                }
                tmpSList.Add(tmpItem.Sprache);
            }
            LanguageDescriptions = tmpSList;


            List<string> tmpDList = new List<string>();
            // System entries are excluded from data-language choices, so a stored IDSpracheDaten
            // belonging to one selects nothing in this list.
            this.lstLanguageData = Model.SKList.Where(x => !x.IstSystem).ToList();
            for (j = 0; j < lstLanguageData.Count; j++)
            {
                SK tmpItem = lstLanguageData[j];
                if (tmpItem.ID == Model.syAnm.IDSpracheDaten)
                {
                    this.SelectedLanguageDataIndex = j;
                }
                tmpDList.Add(tmpItem.Sprache);
            }
            LanguageDataDescriptions = tmpDList;
        }
        #endregion

        #region Overrides

        protected override async void OnBackPressed()
        {
            // A new task result is created before the caption reload below can record an error in
            // it.
            GenerateNewTaskResult<bool>();
            // A change in either ID triggers one save of the whole record; e.g. only the data
            // language moving from 5 to 7 still saves syAnm.
            if (oldSprache != Model.syAnm.IDSprache || oldSpracheDaten != Model.syAnm.IDSpracheDaten)
            {
                UserDialogs.Instance.ShowLoading("");
                // The captured values are refreshed before saving, so a second back press without
                // further edits skips this block.
                this.oldSprache = Model.syAnm.IDSprache;
                oldSpracheDaten = Model.syAnm.IDSpracheDaten;
                SaveData();
                SK tmpS = Mvx.IoCProvider.Resolve<IDatabaseService>().GetSKById(Model.syAnm.IDSprache);
                // The session's content language takes the data-language ID, while the captions
                // are loaded by the interface language's Sprache value.
                Mvx.IoCProvider.Resolve<ISessionService>().IDContentLanguage = Model.syAnm.IDSpracheDaten;
                try
                {
                    await UIManager.Instance.LoadCaptions(tmpS.Sprache);
                }
                catch (System.Exception ex)
                {
                    taskResult.SetError(Utils.Enums.ErrorCode.OTHER_ERROR, ex);
                }
                // Set after the caption reload even when that reload failed and its error went to
                // taskResult.
                LanguageChanged = true;
                UserDialogs.Instance.HideLoading();
            }

            // Runs on every back press, whether or not anything was saved.
            TaskResultHandling(false);
            base.OnBackPressed();
            await _navigationService.Close(this);
        }

        public override void SaveData()
        {
            // Only the syAnm record is written; the SK list is not saved.
            Mvx.IoCProvider.Resolve<IDatabaseService>().UpdateEntry(Model.syAnm);
        }
        #endregion

        #endregion
    }
}
