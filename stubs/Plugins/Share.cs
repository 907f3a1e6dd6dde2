/*
 * Stand-in for Plugin.Share: a plain stand-in of the phone's share sheet and clipboard. What is
 * shared or copied is written to the output, and the clipboard text is kept.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Plugin.Share.Abstractions
{
    public class ShareMessage
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public string Url { get; set; }
    }
}

namespace Plugin.Share
{
    using Plugin.Share.Abstractions;

    public static class CrossShare
    {
        public static ShareImplementation Current { get; } = new ShareImplementation();
    }

    public class ShareImplementation
    {
        public bool SupportsClipboard => true;

        public string ClipboardText { get; private set; }

        public Task<bool> Share(ShareMessage message)
        {
            Console.WriteLine($"[Share] {message.Title} | {message.Text} | {message.Url}");
            return Task.FromResult(true);
        }

        public Task<bool> SetClipboardText(string text)
        {
            ClipboardText = text;
            Console.WriteLine($"[Clipboard] {text}");
            return Task.FromResult(true);
        }

        // The platform hands a picture on here when the app asks to share it.
        public void SharePicture(ImageSource picture)
        {
            Console.WriteLine($"[Share] picture {(picture as UriImageSource)?.Uri?.ToString() ?? (picture as FileImageSource)?.File}");
        }
    }
}
