/*
 * Stand-in for FFImageLoading's CachedImage: a Xamarin.Forms Image (Source and Aspect are its own)
 * with the placeholders and the cache duration that the app's XAML sets.
 */
using System;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public ImageSource LoadingPlaceholder { get; set; }

        public ImageSource ErrorPlaceholder { get; set; }

        public TimeSpan? CacheDuration { get; set; }
    }
}
