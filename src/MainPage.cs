/*
 * Code-behind that only loads its XAML page, a single centered welcome label.
 */
using Xamarin.Forms;
namespace Evvonia
{
	[System.ComponentModel.DesignTimeVisible(false)]
	public partial class MainPage : ContentPage
	{
		public MainPage()
		{
			InitializeComponent();
		}
	}
}
