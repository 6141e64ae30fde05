/*
 * Runs app startup once the view sets SplashScreenComplete to true. InitApp shows the support
 * notice, prunes old error logs, records the server version and ensures the database properties
 * table. It then opens either the login view or the root view. Login is chosen when no user is
 * stored and UI elements were never created, or when the server reports Google2FA; otherwise the
 * stored user's database, languages and captions are loaded first. Errors along the way are
 * collected in taskResult and handled by TaskResultHandling at the end.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Navigation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Tortenix.Core.ApplicationObjects;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Models;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.UI;
using Tortenix.Core.Utils.Settings;

namespace Tortenix.Core.ViewModels
{
    public class SplashScreenViewModel : BaseTortenixViewModel<LoginModel, object>
    {
        private bool isServerUrlVisible;

        private bool splashScreenComplete;

        private readonly IMvxNavigationService _navigationService;

        /// <summary>
        /// English text unless the UI language is German.
        /// </summary>
        public string DbUpdateText => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToUpper() != "DE" ? "Database Update..." : "Datenbank Update...";


        public bool IsServerUrlVisible
        {
            get { return isServerUrlVisible; }
            set
            {
                // A change is raised only when the value really differs.
                if (isServerUrlVisible != value)
                {
                    isServerUrlVisible = value;
                    RaisePropertyChanged(
                        () => IsServerUrlVisible);
                }
            }
        }

        public bool SplashScreenComplete
        {
            get { return splashScreenComplete; }
            set
            {
                // Setting true starts InitApp without awaiting it, so the setter returns at
                // InitApp's first pending await; InitApp sets the flag back to false, and setting
                // false starts nothing.
                splashScreenComplete = value;
                if (splashScreenComplete)
                {
                    InitApp();
                }
            }
        }

        public SplashScreenViewModel(IMvxNavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        private async Task InitApp()
        {
            // Runs first because it may end the process before anything else starts.
            await checkAppExpiry();

            var exceptionHandlerManager = Mvx.IoCProvider.Resolve<IExceptionHandler>();            
            // Passes today's date at midnight minus one month as the cutoff.
            exceptionHandlerManager.DeleteOldErrorLogs(DateTime.Now.Date.AddMonths(-1));

            // A fresh taskResult collects every error set below.
            GenerateNewTaskResult<bool>();

            SplashScreenComplete = false;
            // Starts as a failed result, so with no server URL Success stays false and
            // ServerVersion keeps its old value.
            TaskResult<Version> taskResultNewServerVersionInfo = new TaskResult<Version>(false);
            if (AppSettings.ServerUrl != "" && AppSettings.ServerUrl != null)
            {
                taskResultNewServerVersionInfo = await Mvx.IoCProvider.Resolve<ISyncManagerService>().CheckServerVersion();
            }
            if (taskResultNewServerVersionInfo.Success)
            {
                // save last version with db update
                AppSettings.ServerVersion = taskResultNewServerVersionInfo.Result;
            }
            // Update or Create Local DB first before using IDatabaseService Methodes
            LocalDBUpdate();

            // Reads as (no stored user and no UI elements) or Aktiv2FA; the server request behind
            // Aktiv2FA is made only when the left part is false.
            if (AppSettings.CurrentUserID < 0 && !AppSettings.DBUIElementsCreated ||  Aktiv2FA)
            {
                try
                {
                    // The version check's result is not used here, and captions for key D are
                    // loaded regardless before the login view opens.
                    Mvx.IoCProvider.Resolve<IExcelLoaderService>().CheckFileVersion();
                    await UIManager.Instance.LoadCaptions("D");
                    await _navigationService.Navigate<LoginViewModel>();
                }
                catch (Exception ex)
                {
                    taskResult.SetError(Utils.Enums.ErrorCode.OTHER_ERROR, ex);
                }
            }
            else
            {
                try
                {
                    ISessionService sessionService = Mvx.IoCProvider.Resolve<ISessionService>();
                    IDatabaseService dbManager = Mvx.IoCProvider.Resolve<IDatabaseService>();
                    sessionService.CurrentLocalUser = dbManager.GetLocalUserById(AppSettings.CurrentUserID);
                    
                    // When the local database cannot be initialised, the app falls back to the
                    // login view, reloading captions for key D only if the version check reports a
                    // change.
                    bool success = await dbManager.InitLocalTortenixDatabase(sessionService.CurrentLocalUser.ID, sessionService.CurrentLocalUser);
                    if (!success)
                    {
                        try
                        {
                            if (Mvx.IoCProvider.Resolve<IExcelLoaderService>().CheckFileVersion())
                            {
                                await UIManager.Instance.LoadCaptions("D");
                            }

                            await _navigationService.Navigate<LoginViewModel>();
                        }
                        catch (Exception ex)
                        {
                            taskResult.SetError(Utils.Enums.ErrorCode.OTHER_ERROR, ex);
                        }

                        // Handles errors and returns here, so the final TaskResultHandling below
                        // does not run twice.
                        TaskResultHandling();
                        return;
                    }
                    else
                    {
                        SyAnm syAnm = dbManager.GetSyAnmById(sessionService.CurrentLocalUser.IDSyAnm);
                        ISessionService sessioneService = Mvx.IoCProvider.Resolve<ISessionService>();
                        // sessioneService resolves the same service type again; the user's IDSK
                        // takes the mask language.
                        sessioneService.CurrentLocalUser.IDSK = syAnm.IDSprache;                       

                        sessionService.IDMaskLanguage = syAnm.IDSprache;
                        // Content language falls back to the mask language when IDSpracheDaten is
                        // not positive: 0 gives IDSprache, 3 gives 3.
                        sessionService.IDContentLanguage = syAnm.IDSpracheDaten > 0 ? syAnm.IDSpracheDaten : syAnm.IDSprache;
                        SK syMask = dbManager.GetSKById(sessionService.IDMaskLanguage);
                        if (syMask != null)
                        {
                            UIManager.Instance.ReloadJsonFiles(syMask.Sprache);
                        }
                        else
                        {
                            // A missing SK only records an error; captions still load and
                            // navigation continues.
                            taskResult.SetError(Utils.Enums.ErrorCode.OTHER_ERROR, $"Fehler UIManager.Instance.InitTextBuilder -> SK mit ID {sessionService.IDMaskLanguage}konnte nicht aus DB geladen werden" , "");
                        }

                        // if exist excel file version is different to loaded version in uimanager load captions again
                        if (Mvx.IoCProvider.Resolve<IExcelLoaderService>().CheckFileVersion())
                        {
                            await UIManager.Instance.LoadCaptions("D");
                        }

                        // Captions for the session's culture key load after the key D set.
                        await UIManager.Instance.LoadCaptions(sessioneService.GetCurrentCultureKey());
                        // The crash prompt is answered before the root view opens.
                        await CheckCrashTxt();
                        
                        await _navigationService.Navigate<RootViewModel>();
                    }
                }
                catch (Exception ex)
                {
                    taskResult.SetError(Utils.Enums.ErrorCode.OTHER_ERROR, ex);
                }
            }

            TaskResultHandling();
        }

        /// <summary>
        /// Shows one of three notices by date: before the first cutoff a support-ending note,
        /// between the cutoffs an expiry note, and otherwise a deactivation note after which the
        /// process is killed.
        /// </summary>
        private async Task checkAppExpiry()
        {
            DateTime currentTime = DateTime.Now;
            DateTime firstExpireDate = new DateTime(2024, 12, 31);
            DateTime secondExpireDate = new DateTime(2025, 3, 30);

            string language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

            if (currentTime < firstExpireDate)
            {
                if (language.ToUpper() != "DE")
                {
                    await UserDialogs.Instance.AlertAsync($"Support for the Audit mobile app runs until the end of December 2024. Please work with the new AUDIT system app in the future.");
                }
                else
                {
                    await UserDialogs.Instance.AlertAsync($"Der Support der Audit mobile App läuft noch bis Ende Dezember 2024. Bitte arbeiten Sie in der Zukunft mit der neuen AUDIT System App.");
                }
            }
            else if (currentTime > firstExpireDate & currentTime < secondExpireDate)
            {
                if (language.ToUpper() != "DE")
                {
                    await UserDialogs.Instance.AlertAsync($"Support for the Audit mobile app has expired on December 31, 2024. Please work with the new AUDIT System app in the future. As of March 30, 2025, the Audit mobile app will be deactivated.");
                }
                else
                {
                    await UserDialogs.Instance.AlertAsync($"Der Support der Audit mobile App ist zum 31.12.2024 abgelaufen. Bitte arbeiten Sie in der Zukunft mit der neuen AUDIT System App. Zum 30.03.25 wird die Audit mobile App deaktiviert.");
                }
            }
            else
            {
                if (language.ToUpper() != "DE")
                {
                    await UserDialogs.Instance.AlertAsync($"Support for the Audit mobile app has expired on December 31, 2024. Please work with the new AUDIT System app in the future. As of March 30, 2025, the Audit mobile app was deactivated.");
                }
                else
                {
                    await UserDialogs.Instance.AlertAsync($"Der Support der Audit mobile App ist zum 31.12.2024 abgelaufen. Bitte arbeiten Sie in der Zukunft mit der neuen AUDIT System App. Zum 30.03.25 wurde die Audit mobile App deaktiviert.");
                }

                // Kill runs only after the alert is dismissed, so InitApp never proceeds past
                // checkAppExpiry in this case.
                Process.GetCurrentProcess().Kill();
            }
        }


        /// <summary>
        /// When a crash file exists the user is asked; declining turns off
        /// AppSettings.ShowChecklist, and the file is deleted either way.
        /// </summary>
        private async Task CheckCrashTxt()
        {
            var fileServie = Mvx.IoCProvider.Resolve<IFileService>();
            if (fileServie.CheckCrashFile())
            {
                bool result = await UserDialogs.Instance.ConfirmAsync(GetText("Dialog_CheckCrashFile1"), GetText("Dialog_CheckCrashFile2"), GetText("Dialog_CheckCrashFile3"), GetText("Dialog_CheckCrashFile4"));
                if (!result)
                    AppSettings.ShowChecklist = false;

                fileServie.DeleteCheckTxt();
            }
        }

        private void LocalDBUpdate()
        {
            var dbManager = Mvx.IoCProvider.Resolve<IDatabaseService>();
            // The properties table is created only when reading the properties returns null.
            if (dbManager.getDBPorperties() == null)
            {
                dbManager.CreateDBPropertiesTable();
            }
        }
       
        
       /// <summary>
       /// Fetches the server info synchronously on every read by blocking on .Result and returns
       /// its Google2FA value; a missing key gives false, as does any exception, such as a network
       /// failure or a reply that is not a JSON object.
       /// </summary>
       public bool Aktiv2FA {get {
                try
                {
                    var client = new System.Net.Http.HttpClient();
                    var response = client.GetAsync(AppSettings.ServerUrl + "/api/server/GetServerInfo").Result; 

                    var responseString = response.Content.ReadAsStringAsync().Result;

                    var result = (JObject)JsonConvert.DeserializeObject(responseString);

                    if (result.TryGetValue("Google2FA", out var Serverstatus))
                    {
                        return Serverstatus.Value<bool>();
                    }
                    else { return false; }
                }
                catch { return false; }
        } }



    }
}
