using System.Collections.Generic;

namespace Meltezo.App.Services
{
    /// <summary>
    /// Shows a push notification as a native notification.
    /// </summary>
    public interface INotificator
    {
        void ShowNotification(string title, IDictionary<string, string> pushData);
    }
}
