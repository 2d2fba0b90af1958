using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Meltezo.App.Extensions
{
    /// <summary>
    /// An image that each platform ships under this file name in its own resources, as the
    /// FileImageSource that buttons and toolbar items take.
    /// </summary>
    [ContentProperty(nameof(SourceImage))]
    public class PlatformImage : IMarkupExtension<FileImageSource>
    {
        public string SourceImage { get; set; }

        public FileImageSource ProvideValue(IServiceProvider serviceProvider)
        {
            return (FileImageSource)ImageSource.FromFile(SourceImage);
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }
}
