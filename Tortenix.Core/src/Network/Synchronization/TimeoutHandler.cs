using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Tortenix.Core.Network.Synchronization
{
    /// <summary>
    /// A DelegatingHandler that will throw a TimeoutException if the inner handler throws
    /// an OperationCanceledException and the cancellationToken provided to the handler
    /// has not been cancelled.
    /// </summary>
    public class TimeoutHandler : DelegatingHandler
    {

        /// <summary>
        /// Gets or sets the default timeout to use if one doesn't exist on the request.
        /// </summary>
        public TimeSpan DefaultTimeout { get; set; } = TimeSpan.FromSeconds(100);

        /// <summary>
        /// Sends an HTTP request to the inner handler to send to the server as an asynchronous 
        /// operation. Cancels after the timeout.
        /// </summary>
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // The source is null when the timeout is infinite; a using block accepts null and then
            // disposes nothing. Disposing stops the CancelAfter timer once the send ends.
            using (CancellationTokenSource cts = GetCancellationTokenSource(request, cancellationToken))
            {
                try
                {
                    // Without a source, the caller's token is passed through unchanged.
                    return await base.SendAsync(request, cts?.Token ?? cancellationToken);
                }
                catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
                {
                    // The filter lets a cancellation requested by the caller propagate as
                    // OperationCanceledException. Only the handler's own timer firing becomes a
                    // TimeoutException.
                    throw new TimeoutException();
                }
            }
        }

        private CancellationTokenSource GetCancellationTokenSource(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // A per-request timeout takes precedence; without one, sends cancel after 100 seconds.
            TimeSpan timeout = request.GetTimeout() ?? DefaultTimeout;
            if (timeout == Timeout.InfiniteTimeSpan)
            {
                // No need to create a CTS if there's no timeout
                return null;
            }
            else
            {
                // Linked, so the caller's cancellation still reaches the inner handler.
                var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                cts.CancelAfter(timeout);
                return cts;
            }
        }
    }
}
