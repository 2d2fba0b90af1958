// Stand-in for ReactiveUI.XamForms (not served by NuGet here): a ContentPage that is ReactiveUI's
// view for its view model, written from the pages that derive from it.
using System;
using System.Reactive;
using System.Reactive.Linq;
using Xamarin.Forms;

namespace ReactiveUI.XamForms
{
    /// <summary>
    /// Keeps ViewModel and BindingContext in step, so XAML bindings and ReactiveUI bindings see the
    /// same view model, and is active between Appearing and Disappearing.
    /// </summary>
    public abstract class ReactiveContentPage<TViewModel> : ContentPage, IViewFor<TViewModel>, ICanActivate
        where TViewModel : class
    {
        public static readonly BindableProperty ViewModelProperty = BindableProperty.Create(
            nameof(ViewModel), typeof(TViewModel), typeof(ReactiveContentPage<TViewModel>),
            propertyChanged: (page, _, value) => ((BindableObject)page).BindingContext = value);

        public TViewModel ViewModel
        {
            get => (TViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (TViewModel)value;
        }

        public IObservable<Unit> Activated =>
            Observable.FromEventPattern(x => Appearing += x, x => Appearing -= x).Select(_ => Unit.Default);

        public IObservable<Unit> Deactivated =>
            Observable.FromEventPattern(x => Disappearing += x, x => Disappearing -= x).Select(_ => Unit.Default);

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            ViewModel = BindingContext as TViewModel;
        }
    }
}
