/*
 * Stacks a Label, an Entry and an ErrorLabel vertically. Each inner control is bound to one of
 * this view's own bindable properties, so a page binds only to FormEntry and never reaches the
 * inner controls.
 */
using Xamarin.Forms;

namespace Meltezo.App.Controls
{
    /// <summary>
    /// An entry with its title above it and its error text under it.
    /// </summary>
    public class FormEntry : ContentView
    {
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(FormEntry));

        public static readonly BindableProperty TitleTextColorProperty =
            BindableProperty.Create(nameof(TitleTextColor), typeof(Color), typeof(FormEntry), Color.Default);

        public static readonly BindableProperty KeyboardProperty =
            BindableProperty.Create(nameof(Keyboard), typeof(Keyboard), typeof(FormEntry), Keyboard.Default);

        /// <summary>
        /// Two-way by default, so a page's binding on Text gets what the user types without naming
        /// a mode.
        /// </summary>
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(FormEntry), defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty ErrorTextProperty =
            BindableProperty.Create(nameof(ErrorText), typeof(string), typeof(FormEntry));

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }

        public Color TitleTextColor { get => (Color)GetValue(TitleTextColorProperty); set => SetValue(TitleTextColorProperty, value); }

        public Keyboard Keyboard { get => (Keyboard)GetValue(KeyboardProperty); set => SetValue(KeyboardProperty, value); }

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }

        public string ErrorText { get => (string)GetValue(ErrorTextProperty); set => SetValue(ErrorTextProperty, value); }

        public FormEntry()
        {
            var title = new Label();
            // The inner bindings name this view as their source instead of relying on
            // BindingContext, so whatever context the page gives this view does not change what
            // they read.
            title.SetBinding(Label.TextProperty, new Binding(nameof(Title), source: this));
            title.SetBinding(Label.TextColorProperty, new Binding(nameof(TitleTextColor), source: this));

            var entry = new Entry();
            // Typed text goes back into Text here, and from there through Text's two-way default
            // to the page's own binding.
            entry.SetBinding(Entry.TextProperty, new Binding(nameof(Text), BindingMode.TwoWay, source: this));
            entry.SetBinding(InputView.KeyboardProperty, new Binding(nameof(Keyboard), source: this));

            var error = new ErrorLabel();
            // ErrorLabel sets its own Text and hides itself while ErrorText is empty, so nothing
            // here has to manage the error line's visibility.
            error.SetBinding(ErrorLabel.ErrorTextProperty, new Binding(nameof(ErrorText), source: this));

            Content = new StackLayout { Spacing = 2, Children = { title, entry, error } };
        }
    }
}
