/*
 * List cell showing a cached web picture above the subject, category and start time, all bound to
 * the row's item.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;

namespace Evvonia.TemplatesAppointmentList
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageAndTextView : ViewCell
    {
        public ImageAndTextView()
        {
            // Builds the layout from compiled XAML.
            InitializeComponent();
        }       
    }
}
