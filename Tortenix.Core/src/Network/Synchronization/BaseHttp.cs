/*
 * Sends GET or POST calls to a server, built from a base URL plus a method name, and returns the
 * response body as a string. Failures are written into a shared TaskResult, which is handed to an
 * IExceptionHandler resolved from the MvvmCross IoC container after the call and then replaced
 * with a fresh one. The licensing settings choose between two request paths. The extension methods
 * keep a per-request timeout in the request's Properties, and the private helper reads it to build
 * a CancellationTokenSource.
 */
using MvvmCross;
using Tortenix.Core.ApplicationObjects;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Services.Interfaces;
using Tortenix.Core.UI;
using Tortenix.Core.Utils;
using static Tortenix.Core.Utils.Enums;
using System;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Tortenix.Core.Network.Synchronization
{
    public class BaseHttp
    {
        public string ServerBaseUrl { get; set; }

        /// <summary>
        /// Passes the accumulated taskResult to the handler first and only then replaces it.
        /// Resetting it first would drop the error, and not resetting it would carry one call's
        /// error into the next.
        /// </summary>
        protected void TaskResultHandling(bool printException = false, bool showMessgeBox = true, bool confirm = false, Action okClicked = null, Action cancelClicked = null, bool rethrowException = false)
        {
            Mvx.IoCProvider.Resolve<IExceptionHandler>().TaskResultHandling(taskResult, printException, showMessgeBox, confirm, okClicked, cancelClicked, rethrowException);
            taskResult = new TaskResult<bool>();
        }

        /// <summary>
        /// Collects the error state of the current call until TaskResultHandling hands it on. It is
        /// shared by every call on this instance.
        /// </summary>
        protected TaskResult<bool> taskResult = new TaskResult<bool>();
        /// <summary>
        /// Used by GetCancellationTokenSource when a request carries no timeout of its own.
        /// </summary>
        public TimeSpan DefaultTimeout { get; set; } = TimeSpan.FromSeconds(100);

        public BaseHttp(string serverBaseUrl)
        {
            ServerBaseUrl = serverBaseUrl;
        }

        /// <summary>
        /// Builds the URL by plain concatenation, so ServerBaseUrl must end where methodName can
        /// follow. For example, "srv/api/" + "Orders" + "?" + "id=5" gives "srv/api/Orders?id=5".
        /// Any methodRequestType other than "GET" is sent as POST.
        /// </summary>
        public async Task<string> CallServiceMethod(string methodRequestType, string methodName, string urlParam, string bodyParam = null)
        {
            string result = string.Empty;
            string url = ServerBaseUrl + methodName;
            if (!string.IsNullOrEmpty(urlParam))
            {
                url = url + "?" + urlParam;
            }
            // Uses the first path only when a licensing row exists and its Firma1, upper-cased,
            // equals one fixed company name. A null row takes the else path.
            var settings = Mvx.IoCProvider.Resolve<IDatabaseService>().GetSyLizByProgramm("Tortenix 4");
            if (settings != null && settings.Firma1.ToUpper() == "MUSTERHANDEL NORD GMBH")
            {
                using (var cts = new CancellationTokenSource())
                {
                    var rest = new TimeoutHandler { DefaultTimeout = TimeSpan.FromMinutes(10), InnerHandler = new HttpClientHandler() };
                    using (var client = new HttpClient(rest))
                    {
                        // The client's own timeout is switched off, so any time limit comes from
                        // the handler chain built above it.
                        client.Timeout = Timeout.InfiniteTimeSpan;
                        var request = new HttpRequestMessage(methodRequestType == "GET" ? HttpMethod.Get : HttpMethod.Post, url);
                        if (!string.IsNullOrEmpty(bodyParam))
                        {
                            request.Content = new StringContent(bodyParam, Encoding.UTF8, "application/json");
                        }
                        try
                        {
                            using (HttpResponseMessage response = await client.SendAsync(request, cts.Token))
                            {
                                if (!response.IsSuccessStatusCode)
                                {
                                    // An oversized payload on the SendEMail method gets a
                                    // localized caption instead of the raw reason phrase.
                                    if (response.ReasonPhrase == "Request Entity Too Large" && methodName == "SendEMail")
                                    {
                                        taskResult.SetError(ErrorCode.OTHER_ERROR, CaptionsManager.Instance.GetText("MailView_Error2"), "");
                                    }
                                    else
                                    {
                                        taskResult.SetError(ErrorCode.OTHER_ERROR, response.ReasonPhrase, "");
                                    }
                                }
                                // The body is read even on an error status, so the caller receives
                                // the server's error text while the error is also reported.
                                result = await response.Content.ReadAsStringAsync();
                            }
                            TaskResultHandling();
                            return result;
                        }
                        catch (Exception ex)
                        {
                            // Any exception thrown while sending or reading, a timeout included,
                            // is recorded and handled, and the call returns an empty string.
                            taskResult.SetError(ErrorCode.OTHER_ERROR, ex);
                            result = string.Empty;
                            TaskResultHandling();
                            return result;
                        }
                    }
                }
            }
            else
            {
                using (var client = new HttpClient())
                {
                    // Allows 30 minutes per request. The If-Modified-Since header is set to the
                    // current time on every call.
                    client.Timeout = TimeSpan.FromMinutes(30);
                    client.DefaultRequestHeaders.IfModifiedSince = DateTimeOffset.Now;
                    var request = new HttpRequestMessage(methodRequestType == "GET" ? HttpMethod.Get : HttpMethod.Post, url);
                    if (!string.IsNullOrEmpty(bodyParam))
                    {
                        request.Content = new StringContent(bodyParam, Encoding.UTF8, "application/json");
                    }
                    // This path has no try/catch, so an exception from SendAsync reaches the
                    // caller, and TaskResultHandling is not run.
                    var response = await client.SendAsync(request);

                    if (!response.IsSuccessStatusCode)
                    {
                        if (response.ReasonPhrase == "Request Entity Too Large" && methodName == "SendEMail")
                        {
                            taskResult.SetError(ErrorCode.OTHER_ERROR, CaptionsManager.Instance.GetText("MailView_Error2"), "");
                        }
                        else
                        {
                            taskResult.SetError(ErrorCode.OTHER_ERROR, response.ReasonPhrase, "");
                        }
                    }
                    result = await response.Content.ReadAsStringAsync();
                }
                TaskResultHandling();
                return result;
            }
        }

        /// <summary>
        /// Takes the request's own timeout if one is set, otherwise DefaultTimeout. An infinite
        /// timeout returns null. Otherwise the returned source cancels when either the caller's
        /// token cancels or the timeout elapses, and the caller must dispose it.
        /// </summary>
        private CancellationTokenSource GetCancellationTokenSource(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            TimeSpan timeout = request.GetTimeout() ?? DefaultTimeout;
            if (timeout == Timeout.InfiniteTimeSpan)
            {
                // No need to create a CTS if there's no timeout
                return null;
            }
            else
            {
                var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                cts.CancelAfter(timeout);
                return cts;
            }
        }
    }

    public static class HttpRequestExtensions
    {
        private const string TimeoutPropertyKey = "RequestTimeout";

        public static void SetTimeout(this HttpRequestMessage request, TimeSpan? timeout)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            // Storing null leaves a value that GetTimeout does not see as a TimeSpan. GetTimeout
            // then returns null, so the DefaultTimeout fallback applies.
            request.Properties[TimeoutPropertyKey] = timeout;
        }

        public static TimeSpan? GetTimeout(this HttpRequestMessage request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            object value;
            // A TimeSpan? that holds a value is boxed as a plain TimeSpan, so this type test
            // matches it.
            if (request.Properties.TryGetValue(TimeoutPropertyKey, out value) && value is TimeSpan)
            {
                return (TimeSpan)value;
            }
            return null;
        }
    }
}
