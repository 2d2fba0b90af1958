/*
 * Hands out HttpClient instances from a Microsoft.Extensions IHttpClientFactory built in a private
 * service collection. Its named client "default" runs requests through a TimeoutHandler set to the
 * timeout given at construction.
 */
using System;
using System.Net.Http;
using Meltezo.Common.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Meltezo.App.Services
{
    public class HttpClientFactoryService : IHttpClientFactoryService
    {
        protected readonly IHttpClientFactory _httpClientFactory;
        private readonly TimeSpan _defaultTimeout;

        public HttpClientFactoryService(TimeSpan defaultTimeout)
        {
            _defaultTimeout = defaultTimeout;
            _httpClientFactory = InitializeHttpClientFactory();
        }

        private IHttpClientFactory InitializeHttpClientFactory()
        {
            var serviceCollection = new ServiceCollection();
            serviceCollection.AddHttpClient();
            // The transient registration gives each handler pipeline its own TimeoutHandler
            // carrying _defaultTimeout.
            serviceCollection.AddTransient(provider =>
                new TimeoutHandler {DefaultTimeout = _defaultTimeout});
            serviceCollection.AddHttpClient("default", c => { }).AddHttpMessageHandler<TimeoutHandler>();

            var serviceProvider = serviceCollection.BuildServiceProvider();
            return serviceProvider.GetService<IHttpClientFactory>();
        }


        public HttpClient GetHttpClient(string baseUrl)
        {
            // Each call returns a new client, so setting BaseAddress here, or Timeout in a caller,
            // affects only that client.
            var httpClient = _httpClientFactory.CreateClient("default");
            httpClient.BaseAddress = new Uri(baseUrl);

            return httpClient;
        }
    }
}
