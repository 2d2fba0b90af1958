/*
 * The two genders; by declaration order Male is 0 and Female is 1.
 */
namespace Spicy.App.Models
{
    public enum Gender
    {
        Male,
        Female
    }
}
