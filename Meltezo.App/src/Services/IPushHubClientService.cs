using System.Threading.Tasks;
using Meltezo.App.Models;
using Meltezo.Common;

namespace Meltezo.App.Services
{
    /// <summary>
    /// Tells the backend's push hub which device and which user get push notifications.
    /// </summary>
    public interface IPushHubClientService
    {
        Task<OperationResult<string>> RegisterInstallationAsync(InstallationRegistrationModel installationRegistration);

        Task<OperationResult<string>> UpdateUserForInstallationAsync();
    }
}
