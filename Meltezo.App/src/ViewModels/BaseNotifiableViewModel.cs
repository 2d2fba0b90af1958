using System.Collections.Generic;
using System.Reactive.Disposables;
using Meltezo.App.Models;
using Meltezo.App.Services;
using Meltezo.Common;
using Meltezo.Common.Services;
using ReactiveUI;
using Splat;
using Xamarin.Forms;

namespace Meltezo.App.ViewModels
{
    /// <summary>
    /// Listens for push notifications while active and routes them either to this view model or to
    /// a native notification.
    /// </summary>
    public abstract class BaseNotifiableViewModel : BaseTrackedViewModel
    {
        protected readonly INotificator Notificator;
        protected readonly IAppConstants AppConstants;

        protected BaseNotifiableViewModel(IAppConstants appConstants = null, INotificator notificator = null, ITracker tracker = null, IScreen hostScreen = null) : base(tracker, hostScreen)
        {
            // Injected values win; otherwise both are resolved from the locator, and AppConstants
            // must be non-null before activation because its key is read there.
            AppConstants = appConstants ?? Locator.Current.GetService<IAppConstants>();
            Notificator = notificator ?? Locator.Current.GetService<INotificator>();

            this.WhenActivated(disposables =>
            {
                // Subscribing per activation and unsubscribing on deactivation keeps inactive view
                // models from handling pushes and avoids duplicate subscriptions.
                MessagingCenter.Subscribe<object, IDictionary<string, string>>(this, AppConstants.NotificationReceivedKey,
                    OnMessageReceived);
                new DisposableAction(() =>
                {
                    MessagingCenter.Unsubscribe<object, IDictionary<string, string>>(this, AppConstants.NotificationReceivedKey);
                }).DisposeWith(disposables);
            });
        }

        /// <summary>
        /// Default notification handler for embedded push notifications with view model
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="pushData">push notification payload</param>
        protected virtual void OnMessageReceived(object sender, IDictionary<string, string> pushData)
        {
            // A push whose "action" equals this view model's UrlPathSegment is handled here; for
            // example "Orders" matches OrdersViewModel.
            if (StartingPayload.GetField(pushData, "action") == UrlPathSegment)
            {
                HandleNotificationForThisVM(pushData);
            }
            else
            {
                // Pushes meant for other screens are shown as a native notification titled with
                // the app name.
                ShowNotification(AppConstants.AppName, pushData);
            }
        }

        /// <summary>
        /// Helper method to display native notification for PN received for other VM
        /// </summary>
        /// <param name="title"></param>
        /// <param name="pushData"></param>
        protected virtual void ShowNotification(string title, IDictionary<string, string> pushData)
        {
            // Does nothing when no notificator is available.
            Notificator?.ShowNotification(title, pushData);
        }

        /// <summary>
        /// Handling notification for this particular VM
        /// Should be overriden in descendant VMs
        /// </summary>
        /// <param name="pushData"></param>
        protected virtual void HandleNotificationForThisVM(IDictionary<string, string> pushData)
        {
        }
    }
}
