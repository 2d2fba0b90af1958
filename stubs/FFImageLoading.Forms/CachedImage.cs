// Stand-in for FFImageLoading.Forms (not served by NuGet here): its CachedImage as a plain
// Xamarin.Forms Image, without the caching.
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
    }
}
