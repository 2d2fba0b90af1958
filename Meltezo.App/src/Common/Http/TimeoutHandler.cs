using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Meltezo.Common.Http
{
    /// <summary>
    /// Cancels each request that takes longer than DefaultTimeout and reports it as a
    /// TimeoutException; a cancellation by the caller stays a cancellation.
    /// </summary>
    public class TimeoutHandler : DelegatingHandler
    {
        public TimeSpan DefaultTimeout { get; set; } = TimeSpan.FromSeconds(100);

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
            {
                timeout.CancelAfter(DefaultTimeout);
                try
                {
                    return await base.SendAsync(request, timeout.Token).ConfigureAwait(false);
                }
                catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
                {
                    throw new TimeoutException($"The request to '{request.RequestUri}' timed out after {DefaultTimeout.TotalSeconds} s.");
                }
            }
        }
    }
}
