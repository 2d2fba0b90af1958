namespace Meltezo.App.Services
{
    /// <summary>
    /// Where the backend is: relative paths are appended to ApiBaseUrl.
    /// </summary>
    public interface IApiRouteProvider
    {
        string ApiBaseUrl { get; }

        /// <summary>
        /// Answered with 200 to a HEAD request while the backend is up.
        /// </summary>
        string ApiPingPath { get; }
    }
}
