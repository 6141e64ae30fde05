/*
 * Uploads locally stored checklist rows that are not yet current on the server, then marks them as
 * synced. SendPksToServer reads the pending rows and collects their IDs. When internet access is
 * reported, it resolves the sync and session services from the MvvmCross container and pushes the
 * rows. On success, each returned pair of local ID and server ID is written back to its row. Each
 * failure path stores a localized error in the shared taskResult field, calls TaskResultHandling
 * and returns false.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Tortenix.Core.ApplicationObjects;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Services.Interfaces;
using static Tortenix.Core.Utils.Enums;
using Xamarin.Essentials;

namespace Tortenix.Shared.Services
{
    public sealed partial class DBManager : IDatabaseService
    {
        /// <summary>
        /// Returns true when nothing is pending or the upload succeeded, and false when there is no
        /// internet, the server reports failure or the sync call throws.
        /// </summary>
        public async Task<bool> SendPksToServer(LocalUser user)
        {
            List<int> pkIds = new List<int>();

            TaskResult<object> result = new TaskResult<object>();

            // Rows with Status -20 are skipped, as are rows already flagged AufServerAktuell = 1,
            // so a row is sent again on each call until a successful sync flags it.
            List<Pk> pks = tortenixDB?.Query<Pk>("Select * from pk Where Status != -20 and AufServerAktuell != 1").ToList();

            // With no pending rows the method succeeds at once, without checking the network.
            if(pks.Count < 1)
            {
                return true;
            }

            foreach (Pk entry in pks)
            {
                pkIds.Add(entry.ID);
            }

            // Without internet nothing is sent and the rows stay pending for a later call.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    ISyncManagerService syncManager = MvvmCross.Mvx.IoCProvider.Resolve<ISyncManagerService>();

                    ISessionService sessionService = MvvmCross.Mvx.IoCProvider.Resolve<ISessionService>();

                    // The logged-in session user's credentials are preferred, and the user
                    // parameter is only used when the session has no current user.
                    if(sessionService.CurrentLocalUser != null)
                    {
                        // The token comes from a fresh source that is not kept, so this method
                        // cannot cancel the call.
                        result = await syncManager.SyncChecklistsToServer(pkIds, sessionService.CurrentLocalUser.Name, sessionService.CurrentLocalUser.Password, sessionService.ClientName, new CancellationTokenSource().Token);
                    }
                    else
                    {
                        string userAgent = string.Empty;

                        // The session's client name, built from device data, e.g. "TortenixMobile_Android_"
                        // + manufacturer + "_" + model + "_OS:" + release.
                        userAgent = sessionService.ClientName;
                        result = await syncManager.SyncChecklistsToServer(pkIds, user.Name, user.Password, userAgent, new CancellationTokenSource().Token);
                    }
                    

                    if (result.Success)
                    {
                        // The result is expected to map local ID to server ID, for example {5:
                        // 120} sets row 5's IdServer to 120. A result of any other type throws
                        // here and lands in the catch block.
                        foreach (KeyValuePair<int, int> keyValue in (System.Collections.Generic.Dictionary<int, int>)result.Result)
                        {
                            // IDs the server returns that are not in the pending list are ignored.
                            Pk entry = pks.SingleOrDefault(entry => entry.ID == keyValue.Key);
                            if (entry != null)
                            {
                                entry.IdServer = keyValue.Value;
                                entry.AufServerAktuell = 1;
                                // Each row is saved on its own, so rows the server did not return
                                // stay pending.
                                UpdateEntry(entry);
                            }
                        }
                    }
                    else
                    {
                        string errorMsg = string.Empty;
                        string currentLanguage = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

                        // Any UI language other than German gets the English message.
                        if (currentLanguage.ToUpper() != "DE")
                        {
                            errorMsg = "Database Update: Failure while sending data to the server. Please check your connection with " +
                                       "the server.";
                        }
                        else
                        {
                            errorMsg = "Datenbank Update: Daten konnten nicht an den Server gesendet werden! Bitte stellen Sie sicher, dass eine " +
                                       "Verbindung zum Server besteht.";
                        }

                        // taskResult is a field shared across the partial class, separate from the
                        // local result variable.
                        taskResult.SetError(ErrorCode.UpdateFailed, errorMsg);
                        TaskResultHandling(false, true);
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    string errorMsg = string.Empty;
                    string currentLanguage = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

                    if (currentLanguage.ToUpper() != "DE")
                    {
                        errorMsg = "Database Update: Failure while sending data to the server. Please check your connection with " +
                                   "the server.";
                    }
                    else
                    {
                        errorMsg = "Datenbank Update: Daten konnten nicht an den Server gesendet werden! Bitte stellen Sie sicher, dass eine " +
                                   "Verbindung zum Server besteht.";
                    }

                    // The inner exception's text is appended, and nothing is appended when it is
                    // null.
                    taskResult.SetError(ErrorCode.UpdateFailed, errorMsg + ex.InnerException);
                    TaskResultHandling(false, true);
                    return false;
                }
            }
            else
            {
                string errorMsg = string.Empty;
                string currentLanguage = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

                if (currentLanguage.ToUpper() != "DE")
                {
                    errorMsg = "Database Update: Failure while sending data to the server. Please check your connection with " +
                               "the server.";
                }
                else
                {
                    errorMsg = "Datenbank Update: Daten konnten nicht an den Server gesendet werden! Bitte stellen Sie sicher, dass eine " +
                               "Verbindung zum Server besteht.";
                }

                taskResult.SetError(ErrorCode.UpdateFailed, errorMsg);
                TaskResultHandling(false, true);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Forwards to SendPksToServer unchanged.
        /// </summary>
        private Task<bool> PksSenden(LocalUser user)
        {
            return SendPksToServer(user);
        }
    }
}
