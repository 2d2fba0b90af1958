/*
 * Supplies the app's fixed name and the key used for received notifications through the shared
 * constants interface.
 */
using Meltezo.App.Services;

namespace Spicy.App.Services
{
    public class AppConstants : IAppConstants
    {
        public string NotificationReceivedKey => "NotificationReceived";

        public string AppName => "Spicy";
    }
}
