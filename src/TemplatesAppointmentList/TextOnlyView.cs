/*
 * Text-only list cell showing the subject, category and relative start time from the row's item.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;

namespace Evvonia.TemplatesAppointmentList
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TextOnlyView : ViewCell
	{
		public TextOnlyView()
		{
			// Builds the layout from compiled XAML.
			InitializeComponent();
		}
	}
}
