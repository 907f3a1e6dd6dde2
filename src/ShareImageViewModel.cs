/*
 * Wraps an image source in a bindable command that, when run, publishes that source through
 * MessagingCenter under the "Share" message.
 */
using Xamarin.Forms;

namespace Evvonia
{
    public class ShareImageViewModel
    {
        public Command Share { get; set; }
        public ImageSource Source { get; set; }

        public ShareImageViewModel()
        {
            Share = new Command(ShareCommand);
        }

        public void ShareCommand()
        {
            MessagingCenter.Send(Source, "Share");
        }
    }
}
