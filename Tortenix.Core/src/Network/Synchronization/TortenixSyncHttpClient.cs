/*
 * Wraps the synchronisation server's HTTP endpoints for offline data exchange, login, password
 * handling, reports and version checks, and reports each outcome as a TaskResult. Every endpoint
 * method builds either a URL-encoded query string or a JSON request body. It passes the HTTP verb,
 * endpoint name and that payload to the inherited CallServiceMethod, then turns the returned text
 * into a string, number, date or model object. Exceptions raised in each try block are tagged in
 * the exception's Data with the endpoint URL and mapped to an ErrorCode, so callers check the
 * TaskResult rather than catch. The init calls yield an integer or a SyncServerID, and the
 * download, upload and end calls each take an idSyncServer argument. CheckServerVersion alone uses
 * its own HttpClient and reads the server's info page as XML.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;
using Acr.UserDialogs;
using MvvmCross;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Tortenix.Core.ApplicationObjects;
using Tortenix.Core.Network.Synchronization.ServerModels;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.UI;
using Tortenix.Core.Utils;
using static Tortenix.Core.Utils.Enums;
using Tortenix.Core.Utils.Settings;
using Tortenix.Shared.Services.Models;

#pragma warning disable 1591

namespace Tortenix.Core.Network.Synchronization
{
    /// <summary>
    /// Implements ITortenixSyncHttpClient on top of BaseHttp and declares no fields of its own;
    /// within this class ServerBaseUrl is read only to label errors and for the path check in
    /// GetDatumSyncEmpfehlung.
    /// </summary>
    public class TortenixSyncHttpClient : BaseHttp, ITortenixSyncHttpClient
    {
        /// <summary>
        /// Only passes the server address on to BaseHttp; the class adds no setup of its own.
        /// </summary>
        public TortenixSyncHttpClient(string serverBaseUrl)
            : base(serverBaseUrl)
        {
        }

        #region "Offline-Synchronisierung"

        /// <summary>
        /// Downloads one block of offline data as raw text: startposition, anzahlByte and the sync
        /// server id go to the server, and the response string is stored unchanged, without any
        /// JSON unwrapping.
        /// </summary>
        public async Task<TaskResult<string>> GetOfflineDatenService
            (string username, string passwort, int startposition, string clientPcName, int idSyncServer, int anzahlByte)
        {
            var result = new TaskResult<string>();
            
            // Strings are URL-encoded but numbers go in as is; string.Format writes the bool as
            // False, so the query starts with fertig=False, and a username such as "a b" is sent
            // as "a+b".
            string cacheDummy = string.Format("fertig={0}&username={1}&passwort={2}&startposition={3}&clientPcName={4}&idSyncServer={5}&anzahlByte={6}",
                false, WebUtility.UrlEncode(username), WebUtility.UrlEncode(passwort),
                startposition, WebUtility.UrlEncode(clientPcName), idSyncServer, anzahlByte);

            try
            {
                var response = await CallServiceMethod("GET", "GetOfflineDatenService", cacheDummy);
                result.SetResult(response, true, null);
            }
            catch (Exception ex)
            {
                // Every failure of the call, whatever its real cause, is reported as
                // SERVER_NOT_REACHABLE, with the full endpoint URL attached to the exception for
                // logging.
                ex.Data.Add("Server Base URL:", ServerBaseUrl + "/GetOfflineDatenService");
                result.SetError(ErrorCode.SERVER_NOT_REACHABLE, ex);
            }

            return result;
        }

        /// <summary>
        /// JSON variant of the block download: same parameters plus a fixed syncGeraet of 2, and
        /// the answer is unwrapped from a JSON envelope into a GetOfflineDatenRestServiceResult.
        /// </summary>
        public async Task<TaskResult<GetOfflineDatenRestServiceResult>> GetOfflineDatenRestService
            (string username, string passwort, int startposition, string clientPcName, int idSyncServer, int anzahlByte)
        {
            var result = new TaskResult<GetOfflineDatenRestServiceResult>();

            string cacheDummy = string.Format("username={0}&passwort={1}&startposition={2}&clientPcName={3}&idSyncServer={4}&anzahlByte={5}&syncGeraet={6}",
                WebUtility.UrlEncode(username), WebUtility.UrlEncode(passwort),
                startposition, WebUtility.UrlEncode(clientPcName), idSyncServer, anzahlByte, 2);

            try
            {
                // The body is parsed twice: DeserializeObject yields a token whose text
                // JObject.Parse reads as an object, which also accepts a body that is a JSON
                // string holding the object's text. If the GetOfflineDatenRestServiceResult
                // property is missing, the indexer returns null and ToString throws, which lands
                // in the catch as SERVER_NOT_REACHABLE.
                var responseGET = JsonConvert.DeserializeObject(await CallServiceMethod("GET", "GetOfflineDatenRestService", cacheDummy));
                var responseJObject = JObject.Parse(responseGET.ToString());
                var response = JsonConvert.DeserializeObject<GetOfflineDatenRestServiceResult>(responseJObject["GetOfflineDatenRestServiceResult"].ToString());
                result.SetResult(response, true, null);
            }
            catch (Exception ex)
            {
                ex.Data.Add("Server Base URL:", ServerBaseUrl + "/GetOfflineDatenRestService");
                result.SetError(ErrorCode.SERVER_NOT_REACHABLE, ex);
            }

            return result;
        }

        /// <summary>
        /// Starts a sync session over the query-string endpoint and returns the server's answer as
        /// an integer; letzteSynchronisation is converted to UTC and sent in the sortable "s"
        /// pattern (yyyy-MM-ddTHH:mm:ss) with the invariant culture.
        /// </summary>
        public async Task<TaskResult<int>> OfflineDatenServiceInit(string username, string passwort, string clientPcName,
            int syncArt, DateTime letzteSynchronisation, string prueflistennummerBereitsVorhandenMitDatum, string idFilialStringBeiPrueflistenSyncZuClient,
            bool vergangenheitDerFilialenImportieren, bool letzteTortenixChecklistenSynchronisieren, bool riskManChecklistenSynchronisieren,
            bool unbearbeiteteChecklistenSynchronisieren, int syncGeraet)
        {
            // The TASK 1 to TASK 4 trace entries mark entry, success, failure and exit, so a log
            // shows how far the call got.
            Trace.Info("TASK 1");

            var result = new TaskResult<int>();

            string cacheDummy = string.Format("username={0}&passwort={1}&clientPcName={2}&syncArt={3}&letzteSynchronisation={4}",
                WebUtility.UrlEncode(username), WebUtility.UrlEncode(passwort), WebUtility.UrlEncode(clientPcName),
                syncArt, letzteSynchronisation.ToUniversalTime().ToString("s", CultureInfo.InvariantCulture));
            // These two strings are appended without URL encoding, so they reach the query exactly
            // as passed; the four flags that follow are written as True or False.
            cacheDummy += "&prueflistennummerBereitsVorhandenMitDatum=" + prueflistennummerBereitsVorhandenMitDatum +
                          "&idFilialStringBeiPrueflistenSyncZuClient=" + idFilialStringBeiPrueflistenSyncZuClient +
                          string.Format("&vergangenheitDerFilialenImportieren={0}&letzteTortenixChecklistenSynchronisieren={1}",
                          vergangenheitDerFilialenImportieren, letzteTortenixChecklistenSynchronisieren) +
                          string.Format("&riskManChecklistenSynchronisieren={0}&unbearbeiteteChecklistenSynchronisieren={1}",
                          riskManChecklistenSynchronisieren, unbearbeiteteChecklistenSynchronisieren) +
                          string.Format("&syncGeraet={0}", syncGeraet);

            try
            {
                var response = await CallServiceMethod("GET", "OfflineDatenServiceInit", cacheDummy);
                // int.Parse uses the current culture and throws on any non-numeric body, which the
                // catch reports as SERVER_NOT_REACHABLE.
                result.SetResult(int.Parse(response), true, null);

                Trace.Info("TASK 2");
            }
            catch (Exception ex)
            {
                Trace.Info("TASK 3");

                ex.Data.Add("Server Base URL:", ServerBaseUrl + "/OfflineDatenServiceInit");
                result.SetError(ErrorCode.SERVER_NOT_REACHABLE, ex);
            }

            Trace.Info("TASK 4");

            return result;
        }

        /// <summary>
        /// POST variant of the session start: the same values travel as a JSON body, plus the app
        /// title resolved from IAppService, and the integer answer is then checked for the codes -4
        /// and -5.
        /// </summary>
        public async Task<TaskResult<int>> OfflineDatenServiceInitRest(string username, string passwort, string clientPcName,
            int syncArt, DateTime letzteSynchronisation, string prueflistennummerBereitsVorhandenMitDatum, string idFilialStringBeiPrueflistenSyncZuClient,
            bool vergangenheitDerFilialenImportieren, bool letzteTortenixChecklistenSynchronisieren, bool riskManChecklistenSynchronisieren,
            bool unbearbeiteteChecklistenSynchronisieren, int syncGeraet)
        {
            var result = new TaskResult<int>();

            try
            {
                var request = new OfflineDatenServiceInitRequest()
                {
                    username = username,
                    passwort = passwort,
                    clientPcName = clientPcName,
                    syncArt = syncArt,
                    letzteSynchronisation = letzteSynchronisation.ToString("yyyy-MM-dd HH:mm:ss"),
                    prueflistennummerBereitsVorhandenMitDatum = prueflistennummerBereitsVorhandenMitDatum,
                    idFilialStringBeiPrueflistenSyncZuClient = idFilialStringBeiPrueflistenSyncZuClient,
                    vergangenheitDerFilialenImportieren = vergangenheitDerFilialenImportieren,
                    letzteTortenixChecklistenSynchronisieren = letzteTortenixChecklistenSynchronisieren,
                    riskManChecklistenSynchronisieren = riskManChecklistenSynchronisieren,
                    unbearbeiteteChecklistenSynchronisieren = unbearbeiteteChecklistenSynchronisieren,
                    syncGeraet = syncGeraet,
                    appName = Mvx.IoCProvider.Resolve<IAppService>().AppTitle
                };

                string jsonSerialized = JsonConvert.SerializeObject(request);

                // The query string is empty and the JSON goes in the body; deserializing first
                // means a reply sent as 7 or as the JSON string "7" both become the text 7 before
                // int.Parse.
                var responsePOST = JsonConvert.DeserializeObject(await CallServiceMethod("POST", "OfflineDatenServiceInitRest", string.Empty ,jsonSerialized));
                string response = responsePOST.ToString();
                result.SetResult(int.Parse(response), true, null);

                // The parsed value is stored first and then turned into an error for -4
                // (SYNC_ID_NOT_IDENTIFIED, carrying the exception handler's stack trace) or -5
                // (APP_NAME_ERROR); the check compares text, so only the exact strings -4 and -5
                // match.
                if (response == "-4")
                {
                    result.SetError(ErrorCode.SYNC_ID_NOT_IDENTIFIED, "", Mvx.IoCProvider.Resolve<IExceptionHandler>().StackTrace);
                }

                if (response == "-5")
                {
                    result.SetError(ErrorCode.APP_NAME_ERROR, "", "");
                }
            }
            catch (Exception ex)
            {
                ex.Data.Add("Server Base URL:", ServerBaseUrl + "/OfflineDatenServiceInitRest");
                result.SetError(ErrorCode.SERVER_NOT_REACHABLE, ex);
            }

            return result;
        }


        /// <summary>
        /// Newer session start that sends credentials, client name, sync kind, the app title and a
        /// syncGeraet value as a GET query, and receives a SyncInitDatenResponse whose SyncServerID
        /// is also checked as a status code.
        /// </summary>
        public async Task<TaskResult<SyncInitDatenResponse>> OfflineDatenServiceInitRestNew(string username, string passwort, string clientPcName,
        int syncArt, int syncGeraet)
        {
            var result = new TaskResult<SyncInitDatenResponse>();

            string cacheDummy = string.Format("username={0}&passwort={1}&clientPcName={2}&syncArt={3}",
                                              WebUtility.UrlEncode(username), WebUtility.UrlEncode(passwort), WebUtility.UrlEncode(clientPcName), syncArt) +
                string.Format("&syncGeraet={0}", 2) +
                               "&appName=" + Mvx.IoCProvider.Resolve<IAppService>().AppTitle;

            try
            {
                var responseGET = JsonConvert.DeserializeObject(await CallServiceMethod("GET", "OfflineDatenServiceInitRestNew", cacheDummy));
                var responseJObject = JObject.Parse(responseGET.ToString());
                // Same two-step unwrap as GetOfflineDatenRestService, here of the
                // OfflineDatenServiceInitRestNewResult property.
                var response = JsonConvert.DeserializeObject<SyncInitDatenResponse>(responseJObject["OfflineDatenServiceInitRestNewResult"].ToString());

                result.SetResult(response, true);
                // A SyncServerID of -3 only shows an alert to the user and leaves the result
                // marked successful; -4 and -5 become SYNC_ID_NOT_IDENTIFIED and APP_NAME_ERROR as
                // in OfflineDatenServiceInitRest.
                if (result.Result.SyncServerID == -3)
                {
                    UserDialogs.Instance.Alert("Serverfehler! Bitte Logs auf dem Server einsehen.");
                }

                if (result.Result.SyncServerID == -4)
                {
                    result.SetError(ErrorCode.SYNC_ID_NOT_IDENTIFIED, "", Mvx.IoCProvider.Resolve<IExceptionHandler>().StackTrace);
                }
                if (result.Result.SyncServerID == -5)
                {
                    result.SetError(ErrorCode.APP_NAME_ERROR, "", "");
                }
            }
            catch (Exception ex)
            {
                ex.Data.Add("Server Base URL:", ServerBaseUrl + "/OfflineDatenServiceInitRest");
                result.SetError(ErrorCode.SERVER_NOT_REACHABLE, ex);
            }

            return result;
        }

        /// <summary>
        /// Uploads serialized data through a GET query: dataSerialized is URL-encoded into the
        /// query string, so the whole payload becomes part of the URL, and the raw response text is
        /// returned.
        /// </summary>
        public async Task<TaskResult<string>> WriteOfflineDatenServiceSendData(string username, string passwort, string clientPcName,
            string dataSerialized, int idSyncServer)
        {
            var result = new TaskResult<string>();

            string cacheDummy = string.Format("username={0}&passwort={1}&clientPcName={2}&dataSerialized={3}&idSyncServer={4}",
                WebUtility.UrlEncode(username), WebUtility.UrlEncode(passwort), WebUtility.UrlEncode(clientPcName),
                WebUtility.UrlEncode(dataSerialized), idSyncServer);

            try
            {
                var response = await CallServiceMethod("GET", "WriteOfflineDatenServiceSendData", cacheDummy);
                result.SetResult(response, true, null);
            }
            catch (Exception ex)
            {
                ex.Data.Add("Server Base URL:", ServerBaseUrl + "/WriteOfflineDatenServiceSendData");
                result.SetError(ErrorCode.SERVER_NOT_REACHABLE, ex);
            }

            return result;
        }

        /// <summary>
        /// POST upload: the data, sync id and winSerializer flag are sent as a JSON body with
        /// syncGeraet fixed at 2, and the deserialized reply is returned as text, so a JSON string
        /// reply comes back without its quotes.
        /// </summary>
        public async Task<TaskResult<string>> WriteOfflineDatenServiceSendRestData(string username, string passwort, string clientPcName,
            string dataSerialized, int idSyncServer, bool winSerializer = false)
        {
            var result = new TaskResult<string>();

            WriteOfflineDatenServiceRequest request = new WriteOfflineDatenServiceRequest()
            {
                username = username,
                passwort = passwort,
                clientPcName = clientPcName,
                dataSerialized = dataSerialized,
                idSyncServer = idSyncServer,
                winSerializer = winSerializer,
                syncGeraet = 2
            };

            try
            {
                string jsonSerialized = JsonConvert.SerializeObject(request);
                var responsePOST = await CallServiceMethod("POST", "WriteOfflineDatenServiceSendRestData", string.Empty, jsonSerialized);
                // If the body is the JSON literal null, DeserializeObject returns null and
                // ToString throws, which the catch reports as SERVER_NOT_REACHABLE.
                var response = JsonConvert.DeserializeObject(responsePOST);


                result.SetResult(response.ToString(), true, null);
            }
            catch (Exception ex)
            {
                ex.Data.Add("Server Base URL:", ServerBaseUrl + "/WriteOfflineDatenServiceSendRestData");
                result.SetError(ErrorCode.SERVER_NOT_REACHABLE, ex);
            }

            return result;
        }

        /// <summary>
        /// Closes the sync session for idSyncServer and returns the server's reply as text;
        /// failures here are reported as SERVER_ERROR rather than SERVER_NOT_REACHABLE.
        /// </summary>
        public async Task<TaskResult<string>> WriteOfflineDatenServiceEnd
            (string username, string passwort, string clientPcName, int idSyncServer)
        {
            var result = new TaskResult<string>();

            string cacheDummy = string.Format("username={0}&passwort={1}&clientPcName={2}&idSyncServer={3}&syncGeraet={4}",
                WebUtility.UrlEncode(username), WebUtility.UrlEncode(passwort), WebUtility.UrlEncode(clientPcName),
                idSyncServer, 2);

            try
            {
                var response = await CallServiceMethod("GET", "WriteOfflineDatenServiceEnd", cacheDummy);
                result.SetResult(JsonConvert.DeserializeObject(response).ToString(), true, null);
            }
            catch (Exception ex)
            {
                ex.Data.Add("Server Base URL:", ServerBaseUrl + "/WriteOfflineDatenServiceEnd");
                result.SetError(ErrorCode.SERVER_ERROR, ex);
            }
            return result;
        }

        /// <summary>
        /// Same closing call against the newer endpoint, but the reply text is also read as an
        /// AppSimpleSynchronisation so that a server error code can be detected.
        /// </summary>
        public async Task<TaskResult<string>> WriteOfflineDatenServiceEndNew
           (string username, string passwort, string clientPcName, int idSyncServer)
        {
            var result = new TaskResult<string>();

            string cacheDummy = string.Format("username={0}&passwort={1}&clientPcName={2}&idSyncServer={3}&syncGeraet={4}",
                WebUtility.UrlEncode(username), WebUtility.UrlEncode(passwort), WebUtility.UrlEncode(clientPcName),
                idSyncServer, 2);

            try
            {
                var response = await CallServiceMethod("GET", "WriteOfflineDatenServiceEndNew", cacheDummy);

                result.SetResult(JsonConvert.DeserializeObject(response).ToString(), true, null);

                // Fehlercode 22 turns the result into SERVER_ERROR with the localized
                // TortenixSync_ErrorTB caption as both texts; if the reply cannot be read as that
                // model, the exception lands in the catch as SERVER_ERROR.
                AppSimpleSynchronisation sync = JsonConvert.DeserializeObject<AppSimpleSynchronisation>(result.Result);
                if(sync.Fehlercode == 22)
                {
                    result.SetError(ErrorCode.SERVER_ERROR, CaptionsManager.Instance.GetText("TortenixSync_ErrorTB"), CaptionsManager.Instance.GetText("TortenixSync_ErrorTB"));
                }
            }
            catch (Exception ex)
            {
                ex.Data.Add("Server Base URL:", ServerBaseUrl + "/WriteOfflineDatenServiceEndNew");
                result.SetError(ErrorCode.SERVER_ERROR, ex);
            }
            return result;
        }

        #endregion

        #region "Sonstige Funktionen"

        /// <summary>
        /// Asks for the program version with only credentials; the reply is deserialized and
        /// returned as text, so a body of "1.2" in quotes becomes 1.2.
        /// </summary>
        public async Task<TaskResult<string>> GetProgrammVersion(string username, string passwort)
        {
            var result = new TaskResult<string>();

            string cacheDummy = "username=" + WebUtility.UrlEncode(username) + "&passwort=" + WebUtility.UrlEncode(passwort);

            try
            {
                var response = await CallServiceMethod("GET", "GetProgrammVersion", cacheDummy);
                result.SetResult(JsonConvert.DeserializeObject(response).ToString(), true, null);
            }
            catch (Exception ex)
            {
                ex.Data.Add("Server Base URL:", ServerBaseUrl + "/GetProgrammVersion");
                result.SetError(ErrorCode.SERVER_NOT_REACHABLE, ex);
            }
            return result;
        }

        /// <summary>
        /// Same as GetProgrammVersion with an extra art value passed through to the
        /// GetProgrammVersionMitArt endpoint.
        /// </summary>
        public async Task<TaskResult<string>> GetProgrammVersionMitArt(string username, string passwort, int art)
        {
            var result = new TaskResult<string>();

            string cacheDummy = string.Format("username={0}&passwort={1}&art={2}", WebUtility.UrlEncode(username), WebUtility.UrlEncode(passwort), art);

            try
            {
                var response = await CallServiceMethod("GET", "GetProgrammVersionMitArt", cacheDummy);
                result.SetResult(JsonConvert.DeserializeObject(response).ToString(), true, null);
            }
            catch (Exception ex)
            {
                ex.Data.Add("Server Base URL:", ServerBaseUrl + "/GetProgrammVersionMitArt");
                result.SetError(ErrorCode.SERVER_NOT_REACHABLE, ex);
            }
            return result;
        }

        /// <summary>
        /// Fetches a date from the server and parses it with DateTime.Parse, which follows the
        /// current culture's date formats.
        /// </summary>
        public async Task<TaskResult<DateTime>> GetDatumSyncEmpfehlung(string username, string passwort)
        {
            var result = new TaskResult<DateTime>();
            string cacheDummy = string.Format("username={0}&passwort={1}&syncGeraet={2}",
                WebUtility.UrlEncode(username), WebUtility.UrlEncode(passwort), 2);

            try
            {
                // When the base address contains /About/About/, the method returns at once with a
                // TaskResult on which neither SetResult nor SetError was called.
                if (ServerBaseUrl.Contains("/About/About/"))
                {
                    return result;
                }

                var response = JsonConvert.DeserializeObject(await CallServiceMethod("GET", "GetDatumSyncEmpfehlung", cacheDummy));
                result.SetResult(DateTime.Parse(response.ToString()), true, null);
            }
            catch (Exception ex)
            {
                ex.Data.Add("Server Base URL:", ServerBaseUrl + "/GetDatumSyncEmpfehlung");
                result.SetError(ErrorCode.SERVER_NOT_REACHABLE, ex);
            }
            return result;
        }

        /// <summary>
        /// Fetches a report for the given numbers and returns the deserialized reply as text.
        /// </summary>
        public async Task<TaskResult<string>> GetPruefbericht(string username, string passwort, string prueflistenNummern)
        {
            var result = new TaskResult<string>();
            var date = DateTime.Now;
            // The current local time goes in as CacheDummy, formatted by the current culture, so
            // each request's query string differs; prueflistenNummern and that time are inserted
            // without URL encoding.
            string cacheDummy = string.Format("username={0}&passwort={1}&prueflistenNummern={2}&CacheDummy={3}&syncGeraet={4}",
                WebUtility.UrlEncode(username), WebUtility.UrlEncode(passwort), prueflistenNummern, date, 2);

            try
            {
                var response = await CallServiceMethod("GET", "GetPruefbericht", cacheDummy);
                result.SetResult(JsonConvert.DeserializeObject(response).ToString(), true, null);
            }
            catch (Exception ex)
            {
                ex.Data.Add("Server Base URL:", ServerBaseUrl + "/GetPruefbericht");
                result.SetError(ErrorCode.SERVER_NOT_REACHABLE, ex);
            }
            return result;
        }

        /// <summary>
        /// Checks the login and returns a GetCheckBenutzerResponse, choosing between the plain-text
        /// CheckBenutzer endpoint and the JSON CheckBenutzerMitResponse endpoint by app type and
        /// server version.
        /// </summary>
        public async Task<TaskResult<GetCheckBenutzerResponse>> CheckBenutzer(string username, string passwort)
        {
            var result = new TaskResult<GetCheckBenutzerResponse>();
            // The result starts as a success holding an empty response until the call below
            // replaces it or an error is set.
            result.SetResult(new GetCheckBenutzerResponse(), true);

            string cacheDummy = string.Format("username={0}&passwort={1}&syncGeraet={2}",
                WebUtility.UrlEncode(username), WebUtility.UrlEncode(passwort), 2);

            try
            {
                bool oldWebservice = Constants.IsContainerApp && AppSettings.ServerVersion < new Version("5.0.1.4");
                GetCheckBenutzerResponse response;

                var webServiceName = oldWebservice ? "CheckBenutzer" : "CheckBenutzerMitResponse";
                var rawResponse = await CallServiceMethod("GET", webServiceName, cacheDummy);

                if (oldWebservice)
                {
                    // The old endpoint answers with bare text: exactly "true" means a successful
                    // login, anything else, including "True", means failure, and FirstLoginStatus
                    // is set to 0.
                    response = new GetCheckBenutzerResponse()
                    {
                        LoginOk = rawResponse == "true",
                        FirstLoginStatus = 0
                    };
                }
                else
                {
                    response = JsonConvert.DeserializeObject<GetCheckBenutzerResponse>(rawResponse);
                }

                result.SetResult(response, true, null);
            }
            catch (WebException exWeb)
            {
                exWeb.Data.Add("Server Base URL:", ServerBaseUrl + "/CheckBenutzerMitResponse");
                result.SetError(ErrorCode.SERVER_NOT_REACHABLE, exWeb);
                return result;
            }
            catch (Exception ex)
            {
                ex.Data.Add("Server Base URL:", ServerBaseUrl + "/CheckBenutzerMitResponse");

                // The remaining errors are told apart by their exact message text, so a localized
                // or differently worded message falls through to SERVER_COMMUNICATION_ERROR.
                if (ex.Message == "No such host is known")
                {
                    // This key has no colon, so it differs from the one added above; adding the
                    // same key twice to Data would throw ArgumentException inside the catch.
                    ex.Data.Add("Server Base URL", ServerBaseUrl);
                    result.SetError(ErrorCode.INVALID_SERVER_URL, ex);
                    return result;
                }

                if (ex.Message == "Not Found")
                {
                    result.SetError(ErrorCode.METHOD_NOT_FOUND, ex);
                    return result;
                }

                result.SetError(ErrorCode.SERVER_COMMUNICATION_ERROR, ex);
            }

            return result;
        }

        /// <summary>
        /// Changes the password; the query keys passwortOld and passwortdNew are sent with those
        /// exact spellings, and a reply that is not an integer makes int.Parse throw, which the
        /// catch reports as SERVER_NOT_REACHABLE.
        /// </summary>
        public async Task<TaskResult<int>> ChangePasswort(string username, string passwortOld, string passwortdNew)
        {
            var result = new TaskResult<int>();
            string cacheDummy = string.Format("username={0}&passwortOld={1}&passwortdNew={2}&syncGeraet={3}",
                WebUtility.UrlEncode(username), WebUtility.UrlEncode(passwortOld), WebUtility.UrlEncode(passwortdNew), 2);

            try
            {
                var response = await CallServiceMethod("GET", "ChangePasswort", cacheDummy);
                result.SetResult(int.Parse(response), true, null);
            }
            catch (Exception ex)
            {
                ex.Data.Add("Server Base URL:", ServerBaseUrl + "/ChangePasswort");
                result.SetError(ErrorCode.SERVER_NOT_REACHABLE, ex);
            }

            return result;
        }

        /// <summary>
        /// Sends the E-Mail via the Rest API using POST
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public async Task<TaskResult<string>> SendEMail(SendEMailRequest request)
        {
            var result = new TaskResult<string>();

            try
            {
                string jsonObject = JsonConvert.SerializeObject(request);
                // The query part is empty and the serialized request is the body; the reply is
                // deserialized once, so a JSON string reply is returned without quotes.
                var responsePOST = await CallServiceMethod("POST", "SendEMail", string.Empty, jsonObject);
                var response = JsonConvert.DeserializeObject(responsePOST);

                result.SetResult(response.ToString(), true, null);
            }
            catch (Exception ex)
            {
                ex.Data.Add("Server Base URL:", ServerBaseUrl + "/SendEMail");
                result.SetError(ErrorCode.SERVER_NOT_REACHABLE, ex);
            }

            return result;
        }

        /// <summary>
        /// Requests a password reset by username alone and unwraps the PasswortResetResult property
        /// of the reply with the same two-step parse as GetOfflineDatenRestService.
        /// </summary>
        public async Task<TaskResult<GetPasswortResetResponse>> ResetPassword(string username)
        {
            var result = new TaskResult<GetPasswortResetResponse>();
            string cacheDummy = "username=" + WebUtility.UrlEncode(username);

            try
            {
                var responseGET = JsonConvert.DeserializeObject(await CallServiceMethod("GET", "PasswortReset", cacheDummy));
                var responseJObject = JObject.Parse(responseGET.ToString());
                var response = JsonConvert.DeserializeObject<GetPasswortResetResponse>(responseJObject["PasswortResetResult"].ToString());

                result.SetResult(response, true, null);
            }
            catch (Exception ex)
            {
                ex.Data.Add("Server Base URL:", ServerBaseUrl + "/PasswortReset");
                result.SetError(ErrorCode.SERVER_NOT_REACHABLE, ex);
            }

            return result;
        }

        /// <summary>
        /// Prüft die Serverversion
        /// </summary>
        /// <param name="url">Die alte Url</param>
        /// <returns></returns>
        public async Task<TaskResult<Version>> CheckServerVersion(string url)
        {
            var result = new TaskResult<Version>();

            try
            {
                // Info is appended directly to url, so .../About/ gives .../About/Info while
                // .../About would give .../AboutInfo.
                var aboutUrl = url + "Info";
                var response = String.Empty;

                // This request bypasses CallServiceMethod and goes to the url argument rather than
                // the base address, with a 30-minute timeout and an If-Modified-Since header set
                // to the current time.
                using (var httpClient = new HttpClient())
                {
                    httpClient.Timeout = TimeSpan.FromMinutes(30);
                    httpClient.DefaultRequestHeaders.IfModifiedSince = DateTimeOffset.Now;

                    var request = new HttpRequestMessage(HttpMethod.Get, aboutUrl);
                    HttpResponseMessage responseMsg = await httpClient.SendAsync(request);

                    if (!responseMsg.IsSuccessStatusCode)
                    {
                        taskResult.SetError(ErrorCode.OTHER_ERROR, responseMsg.ReasonPhrase, "");
                    }
                    // The body is read even when the status is not a success, so the parsing below
                    // also runs on an error page.
                    response = await responseMsg.Content.ReadAsStringAsync();
                }

                // Only the page text up to and including the last </ul> is kept (the +5 is the
                // length of </ul>) and wrapped in a small html skeleton with closing div tags for
                // XDocument to parse. If </ul> is absent, LastIndexOf gives -1 and -1 + 5 = 4, so
                // just the first four characters are kept.
                response = "<html>" + Environment.NewLine +
                              "<head>" + Environment.NewLine +
                              "<title>Info</title>" + Environment.NewLine +
                              "</head>" + Environment.NewLine +
                              "<body>" + Environment.NewLine +
                              response.Substring(0, (response.LastIndexOf("</ul>", StringComparison.Ordinal) + 5)) + Environment.NewLine +
                              "    </div>" + Environment.NewLine +
                              "</div>" + Environment.NewLine +
                              "</body>" + Environment.NewLine +
                              "</html>";


                // Parsing throws, and the catch reports SERVER_NOT_REACHABLE, if the kept fragment
                // is not well-formed XML, for example when it holds HTML entities or unclosed
                // tags.
                var xDocument = XDocument.Parse(response);
                //Element welches die About-Infos enthält
                var aboutApp = xDocument.Descendants().Select(element => new
                {
                    element,
                    id = element.Attribute("id")
                }).Where(b => b.id != null && b.id.Value == "lbllblVersion").Select(b => b.element).FirstOrDefault()?.Parent;

                // If no element with id lbllblVersion exists, the result is returned with neither
                // SetResult nor SetError called; the cast below throws InvalidCastException when
                // the next sibling is text rather than an element, which also ends in the catch.
                if (aboutApp != null)
                {
                    //Node aus der Version im About steht
                    var node = (XElement)aboutApp.NextNode;

                    //Einzelne Text-Nodes welche die Version enthält
                    var versionText = node.Nodes().OfType<XText>().Select(t => t.Value);
                    // Only the node's direct text children are joined, so text inside nested
                    // elements is skipped.
                    string dllVersion = string.Concat(versionText).Trim();

                    //Aktuelle Serverversion
                    Version serverVersion;
                    // An unparsable version does not fail the call: the result is still a success,
                    // holding version 0.0.0.0.
                    if (!Version.TryParse(dllVersion, out serverVersion))
                    {
                        serverVersion = new Version(0,0,0,0);
                    }

                    result.SetResult(serverVersion, true);
                }
            }
            catch (Exception ex)
            {
                ex.Data.Add("Server Base URL:", ServerBaseUrl + "/ABOUT/Info");
                result.SetError(ErrorCode.SERVER_NOT_REACHABLE, ex);
            }

            return result;
        }

        #endregion
        /// <summary>
        /// Checks a login together with a second-factor code through CheckBenutzerMit2FA, always
        /// expecting JSON, and maps errors the same way as CheckBenutzer.
        /// </summary>
        public async Task<TaskResult<GetCheckBenutzerResponse>> Check2FACode(string username, string password, string fACode)
        {
            var result = new TaskResult<GetCheckBenutzerResponse>();
            result.SetResult(new GetCheckBenutzerResponse(), true);

            // Unlike CheckBenutzer, no syncGeraet value is sent; the code travels URL-encoded as
            // authCode.
            string cacheDummy = "username=" + WebUtility.UrlEncode(username) + 
                "&passwort=" + WebUtility.UrlEncode(password) +
                "&authCode=" + WebUtility.UrlEncode(fACode);
            try
            {
                GetCheckBenutzerResponse response;
                var rawResponse = await CallServiceMethod("GET", "CheckBenutzerMit2FA", cacheDummy);

                // A body of the JSON literal null deserializes to null, which is then stored as
                // the result.
                response = JsonConvert.DeserializeObject<GetCheckBenutzerResponse>(rawResponse);

                result.SetResult(response, true, null);
            }
            catch (WebException exWeb)
            {
                exWeb.Data.Add("Server Base URL:", ServerBaseUrl + "/CheckBenutzerMit2FA");
                result.SetError(ErrorCode.SERVER_NOT_REACHABLE, exWeb);
                return result;
            }
            catch (Exception ex)
            {
                ex.Data.Add("Server Base URL:", ServerBaseUrl + "/CheckBenutzerMit2FA");

                if (ex.Message == "No such host is known")
                {
                    ex.Data.Add("Server Base URL", ServerBaseUrl);
                    result.SetError(ErrorCode.INVALID_SERVER_URL, ex);
                    return result;
                }

                if (ex.Message == "Not Found")
                {
                    result.SetError(ErrorCode.METHOD_NOT_FOUND, ex);
                    return result;
                }

                result.SetError(ErrorCode.SERVER_COMMUNICATION_ERROR, ex);
            }

            return result;
        }
    }
}
