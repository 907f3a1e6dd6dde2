/*
 * Tabbed root holding the dates, teams, filter and info tabs.
 */
using Xamarin.Forms;

namespace Evvonia
{
	public partial class RootPage : Xamarin.Forms.TabbedPage
	{
		public RootPage()
		{
			InitializeComponent();

			var updates = Helpers.Settings.NewAppUpdates;
			// Release notes for any pending updates appear modally above the tabs.
			if (updates.Count > 0)
			{
				Navigation.PushModalAsync(new NavigationPage(new VersionUpdateInformationPage(updates)));
			}

		}
	}
}
