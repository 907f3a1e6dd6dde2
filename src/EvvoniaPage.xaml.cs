/*
 * Code-behind for a page that shows one centred welcome label.
 */
using Xamarin.Forms;

namespace Evvonia {
	public partial class EvvoniaPage : ContentPage {
		public EvvoniaPage ()
		{
			// Loads the label from the page's XAML; without this call the page stays blank.
			InitializeComponent ();
		}
	}
}
