/*
 * Abstract view model base that adds an API call service, taken from the Splat locator when none
 * is passed. It also adds a helper that runs a call through the inherited DoStuffSafely wrapper.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Meltezo.App.Services;
using Meltezo.Common;
using Meltezo.Common.Services;
using ReactiveUI;
using Splat;

namespace Meltezo.App.ViewModels
{
    public abstract class BaseApiCallViewModel : BaseValidatableViewModel
    {
        protected readonly IApiCallService ApiCallService;
        protected BaseApiCallViewModel(IApiCallService apiCallService = null, IAppConstants appConstants = null, INotificator notificator = null, ITracker tracker = null, IScreen hostScreen = null) : base(appConstants, notificator, tracker, hostScreen)
        {
            ApiCallService = apiCallService ?? Locator.Current.GetService<IApiCallService>();
        }
        
        protected virtual async Task<OperationResult<TData>> DoApiCallSafely<TData>(string relativeUrl,
            HttpMethod httpMethod, object model = null, int timeoutSeconds = 30, byte[] file = null,
            bool authRequired = false,
            bool noDataIsOk = false, CancellationToken cancellationToken = default)
        {
            // Every argument is forwarded unchanged to ExecuteCall, and the same token is given to
            // DoStuffSafely. ConfigureAwait(false) lets this method finish without returning to
            // the captured context.
            return await DoStuffSafely(
                    async () => await ApiCallService.ExecuteCall<TData>(relativeUrl, httpMethod, model, timeoutSeconds, file,
                        authRequired, noDataIsOk,
                        cancellationToken), cancellationToken)
                .ConfigureAwait(false);
        }
    }

}
