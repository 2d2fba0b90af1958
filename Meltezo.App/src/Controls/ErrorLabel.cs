using Xamarin.Forms;

namespace Meltezo.App.Controls
{
    /// <summary>
    /// A red label that shows its ErrorText, and is hidden while there is none.
    /// </summary>
    public class ErrorLabel : Label
    {
        public static readonly BindableProperty ErrorTextProperty = BindableProperty.Create(
            nameof(ErrorText), typeof(string), typeof(ErrorLabel),
            propertyChanged: (label, _, value) =>
            {
                ((ErrorLabel)label).Text = (string)value;
                ((ErrorLabel)label).IsVisible = !string.IsNullOrEmpty((string)value);
            });

        public string ErrorText { get => (string)GetValue(ErrorTextProperty); set => SetValue(ErrorTextProperty, value); }

        public ErrorLabel()
        {
            TextColor = Color.Red;
            IsVisible = false;
        }
    }
}
