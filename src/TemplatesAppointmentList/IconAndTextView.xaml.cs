/*
 * Code-behind for a list cell whose layout and data bindings are defined entirely in its compiled
 * XAML.
 */
using Acr.UserDialogs;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace Evvonia.TemplatesAppointmentList
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IconAndTextView : ViewCell
	{
        public IconAndTextView()
        {
            // Builds the XAML layout; its bindings then read values from the item shown in each
            // row.
            InitializeComponent();
        }
    }
}
