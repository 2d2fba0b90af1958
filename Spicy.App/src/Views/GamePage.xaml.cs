/*
 * Shows the game screen: it connects GameViewModel to labels, buttons, tap gestures and a toolbar
 * item through ReactiveUI bindings, which are created each time the page is activated and disposed
 * with that activation. Four labels fade in whenever their text is about to change, through
 * PropertyChanging handlers that are added on activation and removed in OnDisappearing.
 * OnDisappearing also pauses the turn. The current turn's status decides which play control is
 * visible, and tapping the timer runs whichever of Start or Pause is showing.
 */
using System;
using FFImageLoading.Forms;
using ReactiveUI;
using ReactiveUI.XamForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Spicy.App.ViewModels;
using Meltezo.App.Views;
using System.Threading.Tasks;
using System.Reactive.Disposables;
using Spicy.App.Models;

namespace Spicy.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GamePage : BaseReactiveContentPage<GameViewModel>
    {

        public GamePage()
        {
            InitializeComponent();

            // WhenActivated runs the setup on every activation and passes a CompositeDisposable,
            // so each binding added to it is released when the page deactivates.
            this.WhenActivated(WhenActivatedExecute);

        }

        private void WhenActivatedExecute(CompositeDisposable disposable)
        {
            // OnDisappearing removes these same four subscriptions, so the labels stop fading once
            // the page is gone.
            LabelGameTask.PropertyChanging += OnPropertyChangingEventHandler;
            LabelDoneTo.PropertyChanging += OnPropertyChangingEventHandler;
            LabelDoneBy.PropertyChanging += OnPropertyChangingEventHandler;
            LabelCurrentLevel.PropertyChanging += OnPropertyChangingEventHandler;

            this.OneWayBind(ViewModel, x => x.CurrentTurn.DoneBy.Name, x => x.LabelDoneBy.Text)
                .DisposeWith(disposable);
        
            this.OneWayBind(ViewModel, x => x.CurrentTurn.DoneTo.Name, x => x.LabelDoneTo.Text)
                .DisposeWith(disposable);
           
            this.OneWayBind(ViewModel, x => x.CurrentTurn.Task.Description, x => x.LabelGameTask.Text)
                .DisposeWith(disposable);
         
            // The level number is turned into text before it is shown, for example 1 becomes
            // "Naughtiness level: Soft".
            this.OneWayBind(ViewModel, x => x.CurrentLevel, x => x.LabelCurrentLevel.Text, x => "Naughtiness level: " + TaskLevelToString(x))
                .DisposeWith(disposable);

            // Next play
            this.BindCommand(ViewModel, x => x.Next, x => x.ButtonNext)
                .DisposeWith(disposable);

            // Start count
            this.BindCommand(ViewModel, x => x.Start, x => x.ButtonStart)
                .DisposeWith(disposable);

            // Pause count
            this.BindCommand(ViewModel, x => x.Pause, x => x.ButtonPause)
                .DisposeWith(disposable);

            // Timer
            this.OneWayBind(ViewModel, x => x.RemainingTime.TotalSeconds, x => x.LabelTimer.Text, x => x.ToString("N1"))
                .DisposeWith(disposable);

            // Change level up
            this.BindCommand(ViewModel, x => x.ChangeLevelUp, x => x.ButtonLevelUp)
                .DisposeWith(disposable);

            // Change level down
            this.BindCommand(ViewModel, x => x.ChangeLevelDown, x => x.ButtonLevelDown)
                .DisposeWith(disposable);

            // Play controls visibility
            this.OneWayBind(ViewModel, x => x.CurrentTurn.Status, x => x.ButtonStart.IsVisible, x => x == TurnStatus.Pending || x == TurnStatus.Paused).DisposeWith(disposable);
            // Together with the Start binding above, each status shows at most one control:
            // Pending or Paused shows Start, Running shows Pause, and Done shows Next.
            this.OneWayBind(ViewModel, x => x.CurrentTurn.Status, x => x.ButtonPause.IsVisible, x => x == TurnStatus.Running).DisposeWith(disposable);
            this.OneWayBind(ViewModel, x => x.CurrentTurn.Status, x => x.ButtonNext.IsVisible, x => x == TurnStatus.Done).DisposeWith(disposable);

            // Skip
            this.BindCommand(ViewModel, x => x.Skip, x => x.GestureRecognizerTask).DisposeWith(disposable);

            // Change level up
            this.BindCommand(ViewModel, x => x.ChangeLevelUp, x => x.GestureRecognizerLevelUp).DisposeWith(disposable);

            // Change level down
            this.BindCommand(ViewModel, x => x.ChangeLevelDown, x => x.GestureRecognizerLevelDown).DisposeWith(disposable);

            // Go to settings
            this.BindCommand(ViewModel, x => x.GoToSettings, x => x.ToolbarItemSettings).DisposeWith(disposable);

        }

        /// <summary>
        /// PropertyChanging is raised before the new text is stored, so the label is hidden first
        /// and then fades in as the new value appears.
        /// </summary>
        private void OnPropertyChangingEventHandler(object sender, PropertyChangingEventArgs args)   // Fade in the label when its text changes
        {
            if (args.PropertyName == "Text") 
            {
                if (sender is Label label)
                {
                    // The animation is posted to the main thread, and a fade takes 1000 ms back to
                    // full opacity.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        label.Opacity = 0;
                        await label.FadeTo(1, 1000);
                    });

                }
            }
        }

        /// <summary>
        /// Only levels 0 to 2 have names, and any other value, including a negative one, gives
        /// "Unknown".
        /// </summary>
        private string TaskLevelToString(int level)
        {
            switch (level)
            {
                case 0:
                    return "Platonic";
                case 1:
                    return "Soft";
                case 2:
                    return "Hard";
                default:
                    return "Unknown";
            }
        }

        protected override void OnDisappearing()
        {
            // A ReactiveCommand's Execute returns a cold observable, so without Subscribe the
            // pause would never run.
            ViewModel.Pause.Execute().Subscribe();
            LabelGameTask.PropertyChanging -= OnPropertyChangingEventHandler;
            LabelDoneTo.PropertyChanging -= OnPropertyChangingEventHandler;
            LabelDoneBy.PropertyChanging -= OnPropertyChangingEventHandler;
            LabelCurrentLevel.PropertyChanging -= OnPropertyChangingEventHandler;
            base.OnDisappearing();
        }

        // Start/Pause by tapping on the timer
        private void TapRecognizerTimer_OnTapped(object sender, EventArgs e)
        {
            // Which command runs depends on which button is visible, so in the Done status neither
            // is visible and a tap does nothing.
            if (ButtonStart.IsVisible) ButtonStart.Command.Execute(null);
            else if (ButtonPause.IsVisible) ButtonPause.Command.Execute(null);
        }


    }
}
