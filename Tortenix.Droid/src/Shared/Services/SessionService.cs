/*
 * Holds the state of the current app session: the signed-in local user, language ids and two MD
 * ids that start at -1. The app version and a client name are computed once in the constructor.
 * GetCurrentCultureKey turns the mask language into a culture key through the database service.
 */
using System;
using Tortenix.Core.Database.Tables;
using System.Reflection;
using Tortenix.Core;
using Android.OS;
using MvvmCross;
using Tortenix.Core.Services.Interfaces;

namespace Tortenix.Shared.Services
{
    public class SessionService : ISessionService
    {
        /// <summary>
        /// Both ids stay -1 until a caller sets them.
        /// </summary>
        private int mdOeffentlichID = -1;
        private int mdUserID = -1;

        public SessionService()
        {
            // The version of the assembly that declares Tortenix.Core.App, rendered as a dotted
            // string.
            AppVersion = typeof(Tortenix.Core.App).GetTypeInfo().Assembly.GetName().Version.ToString();
            // The device name is built from the manufacturer, model and Android release. For
            // example, "TortenixMobile_Android_X_Y_OS:13".
            ClientName = "TortenixMobile_Android_" + Build.Manufacturer + "_" + Build.Model + "_OS:" + Build.VERSION.Release;
        }

        public LocalUser CurrentLocalUser { get; set; }
        public int IDMaskLanguage { get; set; }
        public int IDContentLanguage { get; set; }
        public int MDOeffentlichID { get { return mdOeffentlichID; } set { mdOeffentlichID = value; } }
        public int MDUserID { get { return mdUserID; } set { mdUserID = value; } }
        public string AppVersion { get; set; }
        public string ClientName { get; set; }

        /// <summary>
        /// Returns "D" unless a user is set and the language record found for IDMaskLanguage has a
        /// non-empty Sprache. A missing record or an empty value keeps "D".
        /// </summary>
        public string GetCurrentCultureKey()
        {
            string ret = "D";

            if (CurrentLocalUser != null)
            {
                string maskLang = Mvx.IoCProvider.Resolve<IDatabaseService>().GetSKById(IDMaskLanguage)?.Sprache;

                ret = !string.IsNullOrEmpty(maskLang) ? maskLang : ret;
            }

            return ret;
        }

    }
}
