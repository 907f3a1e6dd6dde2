/*
 * Modal rating prompt with three choices: liking opens the platform's store listing, disliking
 * opens a feedback site or mail draft, and cancelling closes the modal. Both rating choices push
 * the next rating request to DateTime.MaxValue.
 */
using System;
using Evvonia.Data;
using Evvonia.Helpers;
using Xamarin.Forms;
namespace Evvonia
{
	public partial class RatingPage : ContentPage
	{
		public RatingPage()
		{
			InitializeComponent();
		}

		void LikeApp_Clicked(object sender, EventArgs e)
		{
			Settings.AskForRatingDate = DateTime.MaxValue; //Never ask for Rating again

			string url;
			if (Device.RuntimePlatform == Device.iOS)
			{
				url = Settings.iOSAppStoreLink;
			}
			else if (Device.RuntimePlatform == Device.Android)
			{
				url = Settings.AndroidAppStoreLink;
			}
			else
			{
				// Platforms other than iOS and Android get an empty URL, so the guard below opens
				// nothing.
				url = System.String.Empty;
			}

			if (!System.String.IsNullOrWhiteSpace(url))
			{
				Device.OpenUri(new System.Uri(url));
			}
		}

		async void DislikeApp_Clicked(object sender, EventArgs e)
		{
			Settings.AskForRatingDate = DateTime.MaxValue; //Never ask for Rating again

			Impressum impressum = new Impressum();
			// The feedback website takes precedence, and the email is used only when no website is
			// set; with neither, the page just closes.
			if (!String.IsNullOrEmpty(impressum.FeedbackWebsite))
			{
				Device.OpenUri(new System.Uri(impressum.FeedbackWebsite));
			}
			else if (!String.IsNullOrEmpty(impressum.Email))
			{
				Device.OpenUri(new System.Uri($"mailto:{impressum.Email}"));
			}
			await Navigation.PopModalAsync();
		}

		async void Cancel_Clicked(object sender, EventArgs e)
		{
			await Navigation.PopModalAsync();
		}
	}
}
