// Stand-in for Xamarin.FFImageLoading.Forms (not served by NuGet here): the image view the welcome
// carousel shows. It is a plain Forms Image; DownsampleToViewSize is kept as the caller sets it.
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public bool DownsampleToViewSize { get; set; }
    }
}
