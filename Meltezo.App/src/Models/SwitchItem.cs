namespace Meltezo.App.Models
{
    /// <summary>
    /// A value with the text that a picker or switch list shows for it.
    /// </summary>
    public class SwitchItem<T>
    {
        public string Text { get; set; }

        public T Value { get; set; }
    }
}
