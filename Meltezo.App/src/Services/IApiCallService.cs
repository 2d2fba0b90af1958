using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Meltezo.Common;

namespace Meltezo.App.Services
{
    /// <summary>
    /// Calls the app's backend; failures come back as error results.
    /// </summary>
    public interface IApiCallService
    {
        Task<OperationResult<T>> ExecuteCall<T>(
            string relativeUrl,
            HttpMethod httpMethod,
            object model = null,
            int timeoutSeconds = 10,
            byte[] file = null,
            bool authRequired = false,
            bool noDataIsOk = false,
            CancellationToken cancellationToken = default);
    }
}
