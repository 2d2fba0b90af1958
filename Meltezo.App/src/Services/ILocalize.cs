using System.Globalization;

namespace Meltezo.App.Services
{
    /// <summary>
    /// The device's language; each platform that needs it registers one in DependencyService.
    /// </summary>
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();
    }
}
