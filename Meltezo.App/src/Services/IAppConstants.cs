namespace Meltezo.App.Services
{
    public interface IAppConstants
    {
        /// <summary>
        /// The MessagingCenter message that carries a received push notification.
        /// </summary>
        string NotificationReceivedKey { get; }

        string AppName { get; }
    }
}
