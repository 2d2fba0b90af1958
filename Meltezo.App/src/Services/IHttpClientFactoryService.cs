/*
 * Hands out an HttpClient for the given backend base URL.
 */
using System.Net.Http;

namespace Meltezo.App.Services
{
    public interface IHttpClientFactoryService
    {
        HttpClient GetHttpClient(string baseUrl);
    }
}
