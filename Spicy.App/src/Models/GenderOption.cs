/*
 * Pairs a display name with a Gender value and has no behaviour.
 */
namespace Spicy.App.Models
{
    public class GenderOption
    {
        public string Name { get; set; }
        public Gender Value { get; set; }
    }
}
