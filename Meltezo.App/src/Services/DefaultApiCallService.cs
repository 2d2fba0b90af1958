/*
 * Sends HTTP calls to the configured API and returns each outcome as an OperationResult, while
 * also tracking whether the API host answers. A ping runs as soon as the service is built and then
 * every 60 seconds, pushing its result into a BehaviorSubject that backs both IsApiReachable and
 * ApiReachable. ExecuteCall also pushes true after a successful re-ping, and false after a failed
 * status or an exception. Before building the request, ExecuteCall checks network access,
 * reachability and login. It then attaches the stored token and a query string, JSON body or file,
 * and sends the request through a client from the HTTP client factory.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Meltezo.App.Resources;
using Meltezo.Common;
using Meltezo.Common.Http;
using Meltezo.Common.Services;
using Splat;
using LogLevel = Meltezo.Common.Services.LogLevel;
using Newtonsoft.Json;
using ReactiveUI;
using Xamarin.Essentials;

namespace Meltezo.App.Services
{
    public class DefaultApiCallService : TrackedService, IApiCallService
    {
        protected readonly string ApiBaseUrl;
        protected readonly string ApiPingUrl;
        protected readonly IApiRouteProvider ApiRouteProvider;
        protected readonly IAccountService AccountService;
        protected readonly IHttpClientFactoryService HttpClientFactory;

        /// <summary>
        /// Backing helper for IsApiReachable; the property reads false while this is still null,
        /// before ToProperty has assigned it.
        /// </summary>
        ObservableAsPropertyHelper<bool> _isApiReachable;
        public bool IsApiReachable => _isApiReachable?.Value ?? false;

        /// <summary>
        /// Seeded with false, so the API counts as unreachable until the first ping or call reports
        /// otherwise.
        /// </summary>
        readonly ISubject<bool> _isApiReachableSubject;

        public IObservable<bool> ApiReachable { get; }


        public DefaultApiCallService(
            ITracker tracker = null,
            IAccountService accountService = null, 
            IApiRouteProvider apiRouteProvider = null,
            IHttpClientFactoryService httpClientFactoryService = null) : base(tracker)
        {
            // Each dependency falls back to the Splat locator when it is not passed in.
            HttpClientFactory = httpClientFactoryService ?? Splat.Locator.Current.GetService<IHttpClientFactoryService>();
            AccountService = accountService ?? Splat.Locator.Current.GetService<IAccountService>();
            ApiRouteProvider = apiRouteProvider ?? Splat.Locator.Current.GetService<IApiRouteProvider>();

            ApiBaseUrl = ApiRouteProvider.ApiBaseUrl;
            // The ping URL is plain string concatenation of base URL and ping path, so any
            // separating slash must come from one of the two values.
            ApiPingUrl = ApiBaseUrl + ApiRouteProvider.ApiPingPath;

            _isApiReachableSubject = new BehaviorSubject<bool>(false);

            _isApiReachableSubject
                .ToProperty(this, x => x.IsApiReachable, out _isApiReachable)
                .DisposeWith(_compositeDisposable);

            // StartWith(0) fires a ping immediately and Interval repeats it every 60 seconds;
            // SelectMany awaits each ping and forwards its bool to the subject.
            Observable
                .Interval(TimeSpan.FromSeconds(60))
                .StartWith(0)
                .SelectMany(async _ => await GetHostReachableAsync(ApiPingUrl).ConfigureAwait(false))
                .Subscribe(_isApiReachableSubject)
                .DisposeWith(_compositeDisposable);

            // WhenAnyValue gives each new subscriber the current IsApiReachable value and then
            // every later change.
            ApiReachable = this
                .WhenAnyValue(x => x.IsApiReachable);
        }

        /// <summary>
        /// Returns true only when a HEAD request to host answers 200 OK within one second; no
        /// internet access, any other status, a timeout or a WebException all give false.
        /// </summary>
        public virtual async Task<bool> GetHostReachableAsync(string host, CancellationToken token = default)
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                return false;

            if (!host.StartsWith("http", StringComparison.InvariantCultureIgnoreCase))
                host = "http://" + host;

            var request = (HttpWebRequest)WebRequest.Create(new Uri(host));
            request.Timeout = 1000;
            request.Method = "HEAD";

            // Timeout covers synchronous requests only, so the asynchronous one is aborted at the
            // same limit, or when the caller cancels.
            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(token);
            timeout.CancelAfter(request.Timeout);

            try
            {
                // The registered Abort makes a pending GetResponseAsync throw a WebException,
                // which the catch below turns into false.
                using (timeout.Token.Register(request.Abort))
                using (HttpWebResponse resp = (HttpWebResponse)await request.GetResponseAsync().ConfigureAwait(false))
                {
                    return resp.StatusCode == HttpStatusCode.OK;
                }
            }
            catch (WebException)
            {
                return false;
            }
        }

        /// <summary>
        /// Appends relativeUrl to ApiBaseUrl, sends the request and returns the deserialized
        /// OperationResult; failures come back as an OperationResult with IsError set.
        /// </summary>
        public async Task<OperationResult<T>> ExecuteCall<T>(
            string relativeUrl,
            HttpMethod httpMethod,
            object model = null,
            int timeoutSeconds = 10, 
            byte[] file = null,
            bool authRequired = false,
            bool noDataIsOk = false,
            CancellationToken cancellationToken = default)
        {
            string url = ApiBaseUrl + relativeUrl;

            try
            {
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    return new OperationResult<T>
                    {
                        IsError = true,
                        Message = AppResources.Not_connected_to_the_internet
                    };
                }

                // When the cached flag is false, the host is pinged again before giving up, so a
                // call can still go ahead between background pings; a success updates the subject
                // for all observers.
                if (!IsApiReachable)
                {
                    if (!await GetHostReachableAsync(ApiPingUrl, cancellationToken))
                    {
                        return new OperationResult<T>
                        {
                            IsError = true,
                            Message = string.Format(AppResources.Api__not_reachable, ApiPingUrl)
                        };
                    }

                    // The api is reachable
                    _isApiReachableSubject.OnNext(true);
                }

                var account = AccountService.GetCurrentAccount();

                // A missing account or empty token stops an auth-required call here, before any
                // request is sent, with IsAuthorizationError set.
                if (authRequired)
                {
                    if (string.IsNullOrEmpty(account?.Token))
                    {
                        return new OperationResult<T>
                        {
                            IsError = true,
                            Message = AppResources.Please_login_first,
                            IsAuthorizationError = true
                        };
                    }
                }

                var requestUri = new Uri(url);
                using var httpClientRequestMessage = new HttpRequestMessage(httpMethod, requestUri);

                // The token is attached whenever one exists, even for calls that don't require
                // auth; in the authRequired case the check above guarantees that account is not
                // null.
                if (authRequired || !string.IsNullOrEmpty(account?.Token))
                {
                    httpClientRequestMessage.Headers.Authorization =
                        new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", account.Token);
                }

                if (model != null)
                {
                    // GET sends the model as a query string built by HttpRequestHelper; every
                    // other method sends it as a UTF-8 JSON body.
                    if (httpMethod == HttpMethod.Get)
                    {
                        httpClientRequestMessage.RequestUri =
                            new Uri(url + "?" + HttpRequestHelper.ToQueryString(model, ","));
                    }
                    else
                    {
                        var modelJson = JsonConvert.SerializeObject(model);
                        httpClientRequestMessage.Content =
                            new StringContent(modelJson, System.Text.Encoding.UTF8, "application/json");
                    }
                }

                // A file replaces any JSON body set above with multipart form data that holds the
                // bytes under the name "image"; the boundary is made unique from the current tick
                // count.
                if (file != null)
                {
                    var boundary = string.Format("--------{0}", DateTime.Now.Ticks);
                     
                    var multipartContent = new MultipartFormDataContent(boundary);

                    var byteArray = new ByteArrayContent(file);
                    multipartContent.Add(byteArray, "image");

                    httpClientRequestMessage.Content = multipartContent;
                }

                var httpClient = HttpClientFactory.GetHttpClient(ApiBaseUrl);
                // Timeout is set on the client created for this call; with the default of 10,
                // SendAsync gives up after ten seconds and the resulting exception lands in the
                // catch below.
                httpClient.Timeout = TimeSpan.FromSeconds(timeoutSeconds);

                using var httpResponse = await httpClient.SendAsync(httpClientRequestMessage, cancellationToken)
                    .ConfigureAwait(false);

                var responseContent = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);

                if (httpResponse.IsSuccessStatusCode)
                {
                    var result = JsonConvert.DeserializeObject<OperationResult<T>>(responseContent);

                    // A success status whose result has no error but null Data becomes an error
                    // unless noDataIsOk is set, so callers that expect a payload never get an
                    // empty success.
                    if (!result.IsError && result.Data == null && !noDataIsOk)
                    {
                        result.IsError = true;
                        result.Message = "No data received";
                    }

                    return result;
                }
                else
                {
                    // A 401 means the stored token was rejected, so the account is cleared and the
                    // caller gets an authorization error; the reachability flag is left unchanged
                    // here.
                    if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        AccountService.ClearAccount();

                        return new OperationResult<T>
                        {
                            IsError = true,
                            Message = AppResources.Please_login_first,
                            IsAuthorizationError = true
                        };
                    }

                    // Any other failed status marks the API unreachable, so the next call re-pings
                    // before sending.
                    _isApiReachableSubject.OnNext(false);

                    return new OperationResult<T>
                    {
                        IsError = true,
                        Message = "Connection failed. '" + url + "' Status code: " + httpResponse.StatusCode
                    };
                }
            }
            catch (Exception ex)
            {
                // Exceptions, including timeouts and cancellation from SendAsync, also mark the
                // API unreachable; they are logged as warnings and returned with the exception
                // attached.
                _isApiReachableSubject.OnNext(false);
                await Tracker.LogAsync(
                    LogLevel.Warning
                    , "Connection failed. '" + url + "' - " + ex.Message, ex).ConfigureAwait(false);

                return new OperationResult<T>
                {
                    IsError = true,
                    Message = "Connection failed. '" + url + "' - " + ex.Message,
                    Exception = ex
                };
            }
        }
    }
}
