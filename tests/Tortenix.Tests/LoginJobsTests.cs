/*
 * Drives the Android app end to end against an in-process test server to check login, first sync,
 * fingerprint login, two-factor codes, password reset and change, the info screen and settings.
 * Each test starts the app through AppHost and scripts answers by replacing standard input. It
 * waits with AppHost.Until for view-model flags, then asserts on AppSettings, the local database
 * or the screen stack. Shown captures what the app and server print during an action, so tests can
 * check dialog texts and request bodies. AssertErrorLogsShared reads the path of the shared zip
 * out of that capture.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Android.App;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.Services.Messages;
using Tortenix.Core.Utils.Settings;
using Tortenix.Droid;
using Tortenix.Droid.Views;
using Xunit;

namespace Tortenix.Tests
{
    /// <summary>
    /// Tests in one xUnit collection run one after another, which these need because they share
    /// static state such as Console, AppSettings and the Mvx IoC container.
    /// </summary>
    [Collection("App")]
    public class LoginJobsTests
    {
        /// <summary>What the app and the server printed (dialogs, requests) while the action ran.</summary>
        private static string Shown(Action action)
        {
            var output = new StringWriter();
            var before = Console.Out;
            // The finally restores the real output even when the action throws, so later tests do
            // not write into this buffer; the exception still propagates and nothing is echoed or
            // returned.
            Console.SetOut(output);
            try { action(); } finally { Console.SetOut(before); }
            // Echoing the capture keeps it visible in the test log as well as returning it.
            Console.Write(output);
            return output.ToString();
        }

        /// <summary>The zip handed to the share sheet holds the day's error log.</summary>
        private static void AssertErrorLogsShared(string shown)
        {
            // Single fails unless exactly one line starts with "Share: "; the path is the text
            // after the last ": ", so "Share: a.zip" yields "a.zip".
            string zip = shown.Split('\n').Single(l => l.StartsWith("Share: ")).Split(": ").Last().Trim();
            using var archive = ZipFile.OpenRead(zip);
            Assert.Contains(archive.Entries, e => e.Name.StartsWith("Error_"));
        }

        [Fact]
        public void First_login_syncs_offers_the_fingerprint_then_logout_and_fingerprint_login_offline()
        {
            // The first sync, cancelled on its popup's cancel line: no user is logged in and the login screen stays.
            var login = AppHost.Start();
            var server = AppHost.Run(TortenixServer.ServerHost.StartAsync());
            bool cancelled = false;
            Exception tapFailed = null;
            // Cancels on the first progress message seen while syncing; the cancelled flag keeps
            // later messages from tapping again.
            var reading = Mvx.IoCProvider.Resolve<IMvxMessenger>().Subscribe<SyncProgressChanged>(m =>
            {
                if (!cancelled && login.ViewModel.IsSyncing)
                {
                    cancelled = true;
                    // Record.Exception keeps a failed tap from throwing inside the messenger
                    // callback; the test asserts on it after the wait instead.
                    tapFailed = Record.Exception(() => AppHost.Tap(PopupWindow.Showing.Last().ContentView.FindViewById<View>(Resource.Id.popUpCancelBtn)));
                }
            });
            AppHost.Enter(login, server.BaseUrl, "demo", "demo1234");
            // Waiting for validation to end as well as for the cancel lets the assertions see the
            // finished state.
            AppHost.Until(() => cancelled && !login.ViewModel.IsValidatingUserData);
            Assert.Null(tapFailed);
            // A CurrentUserID of -1 is how these tests check that no user is logged in.
            Assert.Equal(-1, AppSettings.CurrentUserID);
            Assert.Same(login, Application.Activities.Last());
            // Unsubscribing before the second login keeps that sync from being cancelled too.
            Mvx.IoCProvider.Resolve<IMvxMessenger>().Unsubscribe<SyncProgressChanged>(reading);

            // Answers for the console prompts of the next login; the BiometricLogin assertion
            // below expects the fingerprint offer to have been accepted.
            Console.SetIn(new StringReader("y\ny\ny\n\n"));
            AppHost.Enter(login, server.BaseUrl, "demo", "demo1234");
            var root = AppHost.Top<RootView>();
            AppHost.Until(() => root.ViewModel.bListloaded);
            var db = Mvx.IoCProvider.Resolve<IDatabaseService>();
            int id = AppSettings.CurrentUserID;
            Assert.True(db.GetLocalUserByName("demo", "demo1234").InitialSyncComplete);
            // The two stores come from the test server's data and were stored locally by the
            // completed sync.
            Assert.Equal(new[] { "Filiale Nord", "Filiale Süd" }, db.GetAllFi().Select(f => f.Bezeichnung));
            Assert.Equal(1, AppSettings.BiometricLogin);

            // The server is stopped before logging out, so the fingerprint login that follows has
            // to work offline.
            AppHost.Run(server.StopAsync());
            // Menu item 4 is the logout item, whose caption the settings test checks.
            AppHost.Menu(root, 4);
            // A RootView other than the old one shows that the fingerprint login let the user back
            // in.
            AppHost.Until(() => Application.Activities.LastOrDefault() is RootView next && next != root);
            Assert.Equal(id, AppSettings.CurrentUserID);
            // The stores from the first sync are still in the local database without a server.
            Assert.Equal(2, db.GetAllFi().Count);
        }

        [Fact]
        public void Login_screen_privacy_notice_refused_logins_and_error_logs()
        {
            Console.SetIn(new StringReader(""));
            var login = AppHost.Start();
            // Before any sync has stored server options, these buttons are hidden.
            Assert.All(new[] { Resource.Id.loginResetPasswordButton, Resource.Id.buttonSync, Resource.Id.buttonAuditList }, id => Assert.Equal(ViewStates.Gone, login.FindViewById<View>(id).Visibility));
            AppHost.Tap(login, Resource.Id.loginPrivacyNoticeButton);
            var notice = AppHost.Top<PrivacyNoticeView>();
            Assert.StartsWith("DATENSCHUTZHINWEISE AUDIT MOBILE", notice.FindViewById<TextView>(Resource.Id.privacyNoticeText).Text);
            notice.OnBackPressed();
            Assert.Same(login, AppHost.Top<LoginView>());

            var server = AppHost.Run(TortenixServer.ServerHost.StartAsync());
            string shown = Shown(() =>
            {
                // The first attempt has no user name; the DoesNotContain check below shows that
                // its password never reached the server.
                AppHost.Enter(login, server.BaseUrl, null, "demo1234");
                AppHost.Type(login, Resource.Id.loginUserNameEdit, "demo");
                AppHost.Type(login, Resource.Id.loginPasswordEdit, "falsch");
                // Submits through the keyboard's Go action on the password field rather than
                // through a button.
                login.FindViewById<EditText>(Resource.Id.loginPasswordEdit).OnEditorAction(ImeAction.Go);
                AppHost.Until(() => login.ViewModel.ButtonsEnabled && !login.ViewModel.IsValidatingUserData);
            });
            AppHost.Run(server.StopAsync());
            // Requests are printed with their form body, so the wrong login shows up as
            // username=demo&passwort=falsch.
            Assert.DoesNotContain("passwort=demo1234", shown);
            Assert.Contains("username=demo&passwort=falsch", shown);
            Assert.Contains("Ungültiger Benutzer", shown);
            Assert.Same(login, Application.Activities.Last());
            Assert.Equal(-1, AppSettings.CurrentUserID);

            // Error logs can be sent from the login screen without a logged-in user.
            AssertErrorLogsShared(Shown(() => AppHost.Tap(login, Resource.Id.loginSendErrorLogsButton)));
        }

        [Fact]
        public void Two_factor_login_refuses_a_wrong_code_and_takes_the_right_one()
        {
            string data = AppHost.ServerData();
            // Switches the server's Google2FA setting on in this data folder before LogIn starts
            // the server from it.
            File.WriteAllText(Path.Combine(data, "settings.json"), "{\"Google2FA\":true}");
            // The first code must be refused; the second is accepted and shows up as authCode in
            // the request.
            Console.SetIn(new StringReader("111111\n246810\n"));
            string shown = Shown(() => AppHost.LogIn(out var server, "pruefer", "pruefer1234", data));
            Assert.Contains("Falscher Bestätigungscode", shown);
            Assert.Contains("authCode=246810", shown);
            Assert.Equal("pruefer", Mvx.IoCProvider.Resolve<ISessionService>().CurrentLocalUser.Name);
        }

        [Fact]
        public void Reset_password_then_set_a_new_one_by_its_rules_and_log_in_with_it_offline()
        {
            Console.SetIn(new StringReader(""));
            var root = AppHost.LogIn(out var server);
            // The reset button shows once a normal sync has stored the server's reset option.
            AppHost.Menu(root, 1);
            var sync = AppHost.Top<SyncView>();
            AppHost.Tap(sync, Resource.Id.syncButton);
            // Waits until the sync has stored the reset option and has finished.
            AppHost.Until(() => AppSettings.PasswortZuruecksetzenErlauben == 1 && !sync.ViewModel.IsSyncing);
            sync.OnBackPressed();
            AppHost.Until(() => Application.Activities.LastOrDefault() == root);
            AppHost.Menu(root, 4);
            var login = AppHost.Top<LoginView>();
            Assert.Equal(-1, AppSettings.CurrentUserID);
            Assert.Null(Mvx.IoCProvider.Resolve<ISessionService>().CurrentLocalUser);

            AppHost.Tap(login, Resource.Id.loginResetPasswordButton);
            var reset = AppHost.Top<ResetPasswordView>();
            AppHost.Type(reset, Resource.Id.resetPasswordUserNameEdit, "demo");
            AppHost.Tap(reset, Resource.Id.resetPasswordButton);
            // The server writes the reset mail into its state folder; the new password is the text
            // after the last ": " in it.
            AppHost.Until(() => Directory.GetFiles(server.StateDir, "mail.txt", SearchOption.AllDirectories).Length > 0);
            string password = File.ReadAllText(Directory.GetFiles(server.StateDir, "mail.txt", SearchOption.AllDirectories)[0]).Split(": ").Last().Trim();
            AppHost.Tap(reset, Resource.Id.resetPasswordCancelButton);
            AppHost.Enter(AppHost.Top<LoginView>(), server.BaseUrl, "demo", password);
            var set = AppHost.Top<SetNewPasswordView>();
            // Logging in with the reset password opens the new-password screen with status
            // PasswordReset.
            Assert.Equal((int)SyAnm.FirstLoginStates.PasswordReset, set.ViewModel.Model.syAnm.FirstLoginStatus);

            // The server asks for complexity 2: upper and lower case letters and a digit.
            AppHost.Type(set, Resource.Id.setNewPasswordOldEdit, password);
            string shown = Shown(() =>
            {
                // Each bad password breaks one rule in turn: the same as the old one, too short,
                // and no digit.
                foreach (var bad in new[] { password, "Ab12", "Abcdefgh" })
                {
                    AppHost.Type(set, Resource.Id.setNewPasswordNewEdit, bad);
                    AppHost.Tap(set, Resource.Id.setNewPasswordAcceptButton);
                }
            });
            Assert.Contains("Neues Passwort gleicht dem alten", shown);
            Assert.Contains("mindestens 6 Zeichen", shown);
            Assert.Contains("Passwort braucht mindestens 8 Zeichen mit Groß- und Kleinbuchstaben und einer Ziffer", shown);
            // Going back and logging in again with the reset password opens a fresh new-password
            // screen.
            set.OnBackPressed();
            AppHost.Enter(AppHost.Top<LoginView>(), server.BaseUrl, "demo", password);
            set = AppHost.Top<SetNewPasswordView>();
            AppHost.Type(set, Resource.Id.setNewPasswordOldEdit, password);
            AppHost.Type(set, Resource.Id.setNewPasswordNewEdit, "Geheim99");
            AppHost.Tap(set, Resource.Id.setNewPasswordAcceptButton);
            root = AppHost.Top<RootView>();
            // After the server stops, the new password is still recorded in its users.json, and
            // the local status is PasswordChanged.
            AppHost.Run(server.StopAsync());
            Assert.Equal((int)SyAnm.FirstLoginStates.PasswordChanged, Mvx.IoCProvider.Resolve<IDatabaseService>().GetSyAnmByName("demo").FirstLoginStatus);
            Assert.Contains("\"Password\":\"Geheim99\"", File.ReadAllText(Path.Combine(server.StateDir, "users.json")));

            // Offline, the replaced password is refused and the new one lets the user in.
            AppHost.Menu(root, 4);
            login = AppHost.Top<LoginView>();
            // With the server stopped, the replaced password is checked against local data and
            // refused.
            AppHost.Enter(login, server.BaseUrl, "demo", password);
            AppHost.Until(() => login.ViewModel.ButtonsEnabled && !login.ViewModel.IsValidatingUserData);
            Assert.Same(login, Application.Activities.Last());
            AppHost.Enter(login, server.BaseUrl, "demo", "Geheim99");
            AppHost.Top<RootView>();
            Assert.Equal("demo", Mvx.IoCProvider.Resolve<ISessionService>().CurrentLocalUser.Name);

            // A password older than the server's 30 days is changed at login, and the next login is let in.
            string data = AppHost.ServerData(), options = Path.Combine(data, "OptionenWebPos.xml");
            // Raises the server's password expiry from 0 to 30 days by string replacement; the new
            // app and server then start from this data folder.
            File.WriteAllText(options, File.ReadAllText(options).Replace("PasswortAblaufNachxTagen</Bezeichnung><WertInt>0<", "PasswortAblaufNachxTagen</Bezeichnung><WertInt>30<"));
            login = AppHost.Start();
            server = AppHost.Run(TortenixServer.ServerHost.StartAsync(dataDir: data));
            AppHost.Enter(login, server.BaseUrl, "demo", "demo1234");
            set = AppHost.Top<SetNewPasswordView>();
            AppHost.Type(set, Resource.Id.setNewPasswordOldEdit, "demo1234");
            AppHost.Type(set, Resource.Id.setNewPasswordNewEdit, "Geheim99");
            AppHost.Tap(set, Resource.Id.setNewPasswordAcceptButton);
            // After the forced change, logs out and back in with the new password.
            AppHost.Menu(AppHost.Top<RootView>(), 4);
            AppHost.Enter(AppHost.Top<LoginView>(), server.BaseUrl, "demo", "Geheim99");
            AppHost.Top<RootView>();
            AppHost.Run(server.StopAsync());
        }

        [Fact]
        public void Info_shows_versions_log_folder_privacy_notice_and_sends_error_logs()
        {
            Console.SetIn(new StringReader(""));
            var root = AppHost.LogIn(out var server);
            AppHost.Run(server.StopAsync());
            AppHost.Menu(root, 2);
            var info = AppHost.Top<InfoView>();
            // Both versions still show with the server stopped.
            Assert.Equal(("1.0.0.0", "5.7.0.0"), (info.FindViewById<TextView>(Resource.Id.infoAppVersion).Text, info.FindViewById<TextView>(Resource.Id.infoServerVersion).Text));
            Assert.Equal(Mvx.IoCProvider.Resolve<IFileService>().LoggingDirectoryPath, info.FindViewById<TextView>(Resource.Id.infoErrorLogDirectory).Text);

            AppHost.Tap(info, Resource.Id.infoPrivacyNoticeButton);
            var notice = AppHost.Top<PrivacyNoticeView>();
            // This notice text starts in a different case from the one on the login screen.
            Assert.StartsWith("Datenschutzhinweise Audit mobile", notice.FindViewById<TextView>(Resource.Id.privacyNoticeText).Text);
            notice.OnBackPressed();
            Assert.Same(info, AppHost.Top<InfoView>());
            AssertErrorLogsShared(Shown(() => AppHost.Tap(info, Resource.Id.infoSendErrorLogsButton)));
        }

        [Fact]
        public void Settings_change_mask_and_data_language_and_fingerprint_login()
        {
            Console.SetIn(new StringReader(""));
            var root = AppHost.LogIn(out var server);
            AppHost.Run(server.StopAsync());
            // A second language whose caption of the logout item differs.
            var db = Mvx.IoCProvider.Resolve<IDatabaseService>();
            // Adds a language "E" with its own caption for the logout item, so switching languages
            // shows whether the menu follows.
            int sk = db.InsertEntry(new SK { Sprache = "E" }, typeof(SK));
            int element = db.InsertEntry(new UIElement { FormNr = 175, ObjName = "RootView_LogoutButton" }, typeof(UIElement));
            db.InsertEntry(new UICaption { IDUIElement = element, IDSK = sk, Bezeichnung = "Log out" }, typeof(UICaption));

            AppHost.Menu(root, 3);
            var settings = AppHost.Top<Tortenix.Droid.Views.Activities.SettingsView>();
            // Waits for the language list before opening the pickers.
            AppHost.Until(() => settings.ViewModel.LanguageDescriptions != null);
            // The switch turns fingerprint login on for the current user, and the second tap turns
            // it off.
            AppHost.Tap(settings, Resource.Id.settingsBiometricSwitch);
            Assert.Equal((1, "demo"), (AppSettings.BiometricLogin, AppSettings.BiometricUsername));
            AppHost.Tap(settings, Resource.Id.settingsBiometricSwitch);
            Assert.Equal(0, AppSettings.BiometricLogin);
            AppHost.Tap(settings, Resource.Id.settings_text_view_language);
            AppHost.Pick(settings, 1);
            AppHost.Tap(settings, Resource.Id.settings_text_view_theme);
            // The picker behind settings_text_view_theme sets the data language, as the
            // IDSpracheDaten check below shows.
            AppHost.Pick(settings, 1);
            Assert.Equal(("E", "E"), (settings.FindViewById<TextView>(Resource.Id.settings_text_view_language).Text, settings.FindViewById<TextView>(Resource.Id.settings_text_view_theme).Text));
            settings.OnBackPressed();
            Assert.Same(root, AppHost.Top<RootView>());
            var syAnm = db.GetSyAnmByName("demo");
            Assert.Equal((sk, sk), (syAnm.IDSprache, syAnm.IDSpracheDaten));
            // The logout item now carries the caption of language "E".
            Assert.Equal("Log out", root.ViewModel.MainMenuItems[4].Title);
        }
    }
}
