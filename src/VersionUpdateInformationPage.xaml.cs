/*
 * Shows a modal page listing the update notes passed in as strings, and closes itself with an
 * animated pop when OK is pressed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;

namespace Evvonia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VersionUpdateInformationPage : ContentPage
    {
        public VersionUpdateInformationPage(List<string> updates)
        {
            InitializeComponent();
            list.ItemsSource = updates;
        }

        async void OnOKButtonClicked(object sender, System.EventArgs e)
        {
            await Navigation.PopModalAsync(true);
        }
    }
}
