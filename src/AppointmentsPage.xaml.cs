/*
 * Shows the list of appointments in either a grouped list or an image grid, and keeps the list in
 * sync with stored settings for view mode, favorites filter and search. The constructor fills both
 * controls from local storage, and RefreshDisplay reloads them from the server when no cached data
 * exists, an update is flagged or a pull-to-refresh forces it. Toolbar handlers change a setting
 * and then call RefreshDisplay, which always rebinds both controls from local data. Tapping an
 * item may show an interstitial ad and then opens the appointment's detail page.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DLToolkit.Forms.Controls;
using Plugin.DeviceInfo;
using Plugin.Share;
using Plugin.Share.Abstractions;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evvonia
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class AppointmentsPage : ContentPage
  {
    /// <summary>
    /// Resolved once in the constructor and used on item taps when the ad counter setting says an
    /// ad is due.
    /// </summary>
    Ads.IAdInterstitial adInterstitial;
    public AppointmentsPage()
    {
      InitializeComponent();
      FlowListView.Init();
      adInterstitial = DependencyService.Get<Ads.IAdInterstitial>();
      if (string.IsNullOrEmpty(Helpers.Settings.SelectedView))
      {
        Helpers.Settings.SelectedView = "IconAndTextView";
      }
      // Each new page starts with no search active, using DateTime.MinValue and null tags as the
      // "no search" values that Search_Clicked also restores.
      Helpers.Settings.MySearchDate = DateTime.MinValue;
      Helpers.Settings.MySearchTags = null;

      if (Helpers.Settings.ShowFavoritesOnly)
        FavoriteToolbarItem.IconImageSource = "ic_star.png";
      else
        FavoriteToolbarItem.IconImageSource = "ic_star_border.png";

      {//try to read data from local storage first to avoid delay
        // Both controls are bound here so the page shows cached data at once, before OnAppearing
        // runs RefreshDisplay.
        var appointments = Data.Appointment.GetAllAppointmentsFromLocal();
        var appointmentListGrouped = Data.AppointmentListGrouped.GetAppointmentList();
        allAppointments.ItemsSource = appointmentListGrouped;
        allAppointments.ItemTemplate = new TemplatesAppointmentList.IconAndTextTemplateSelector();
        FlowAppointments.FlowItemsSource = appointments;
        // Only one of the two controls is visible: the image grid for "ImagesView", the grouped
        // list for every other view.
        if (Helpers.Settings.SelectedView == "ImagesView")
        {
          allAppointments.IsVisible = false;
        }
        else
        {
          FlowAppointments.IsVisible = false;
        }
      }
    }

    async void ToggleFavorite_Clicked(object sender, EventArgs e)
    {
      // The two checks only block turning the filter on. Turning it off always succeeds, because
      // both require ShowFavoritesOnly to be false.
      if (!Helpers.Settings.ShowFavoritesOnly && Data.Tag.GetAllTagsFromLocal(true).Count == 0)//not active
      {
        Acr.UserDialogs.UserDialogs.Instance.Alert("Wähle zunächst über das Menü Deine Favoriten aus.", "Keine Favoriten gesetzt");
      }
      else if (!Helpers.Settings.ShowFavoritesOnly && Data.Appointment.GetAllAppointmentsFromLocal(true).Count == 0)//not active
      {
        Acr.UserDialogs.UserDialogs.Instance.Alert("Ihre favorisierten Teams werden demnächst leider nicht live gezeigt.", "Keine Spiele", "OK");
      }
      else
      {
        // The setting is flipped before the refresh so the rebound lists already reflect the new
        // filter; the icon is updated afterwards.
        Helpers.Settings.ShowFavoritesOnly = !Helpers.Settings.ShowFavoritesOnly;
        await RefreshDisplay(false);
        if (Helpers.Settings.ShowFavoritesOnly)
          FavoriteToolbarItem.IconImageSource = "ic_star.png";
        else
          FavoriteToolbarItem.IconImageSource = "ic_star_border.png";
      }
    }


    async void ToggleViewList_Clicked(object sender, EventArgs e)
    {
      // The view mode cycles IconAndTextView, TextOnlyView, ImageAndTextView, ImagesView and back
      // to IconAndTextView. An unrecognised stored value restarts the cycle at IconAndTextView.
      switch (Helpers.Settings.SelectedView)
      {
        case "IconAndTextView":
          Helpers.Settings.SelectedView = "TextOnlyView";
          break;
        case "IconsAndTextView":
          Helpers.Settings.SelectedView = "TextOnlyView";
          break;
        case "TextOnlyView":
          Helpers.Settings.SelectedView = "ImageAndTextView";
          break;
        case "ImageAndTextView":
          Helpers.Settings.SelectedView = "ImagesView";
          break;
        case "ImagesView":
          Helpers.Settings.SelectedView = "IconAndTextView";
          break;
        default:
          Helpers.Settings.SelectedView = "IconAndTextView";
          break;
      }
      if (Helpers.Settings.SelectedView == "ImagesView")
      {
        allAppointments.IsVisible = false;
        FlowAppointments.IsVisible = true;
      }
      else
      {
        allAppointments.IsVisible = true;
        FlowAppointments.IsVisible = false;
      }
      await RefreshDisplay(false);
    }

    /// <summary>
    /// Refresh runs before the rating prompt, so any connection alerts are awaited before the
    /// rating question appears.
    /// </summary>
    protected override async void OnAppearing()
    {
      base.OnAppearing();

      await RefreshDisplay(false);

      await AskForRating();
    }

    public async void OnRefreshing(object sender, EventArgs e)
    {
      // Pull-to-refresh always forces a server reload. Afterwards the spinner is cleared on both
      // controls, because either one may have started it.
      await RefreshDisplay(true);
      //stop showing the long refresh animation because we are done refreshing     
      if (this.allAppointments.IsRefreshing)
        this.allAppointments.IsRefreshing = false;
      if (this.FlowAppointments.IsRefreshing)
        this.FlowAppointments.IsRefreshing = false;
    }


    /// <summary>
    /// Always returns true, including when an exception was caught, so the result does not show
    /// whether loading succeeded.
    /// </summary>
    public async Task<bool> RefreshDisplay(bool alwaysReloadfromServer)
    {
      try
      {
        var elements = Helpers.Settings.AppointmentsXML;
        // Goes to the server when there is no cached XML, when the update flag is set, or when the
        // caller forces it.
        if ((elements == null || Helpers.Settings.NeedUpdateAppointments) | alwaysReloadfromServer)
        {
          if (ConnectionManager.IsOnline())
          {
            Acr.UserDialogs.UserDialogs.Instance.Toast("Daten werden aktualisiert...", TimeSpan.FromSeconds(3));
            bool resultOk = await ConnectionManager.RefreshAppointmentsFromServer();
            if (!resultOk)
            {
              // A failed download falls back to local data and tells the user how long ago the
              // last successful retrieval was.
              var lastUpdateText = Helpers.General.DateToText(Helpers.Settings.LastDataRetrievalAppointments.ToLocalTime(), "Seit ");
              await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(string.Format("Bitte prüfe die Verbindung. {0} wurden die neuen Daten nicht mehr vom Server geladen.", lastUpdateText), "Keine Internetverbindung", "OK");
            }
          }
          else if (Helpers.Settings.LastDataRetrievalAppointments == DateTime.MinValue)
          {
            await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Um die Daten zu laden benötigst Du eine Internetverbindung. Bitte prüfe die Verbindung.", "Keine Internetverbindung", "OK");
          }
          else
          {
            var lastUpdateText = Helpers.General.DateToText(Helpers.Settings.LastDataRetrievalAppointments.ToLocalTime(), "Seit ");
            await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(string.Format("Bitte prüfe die Verbindung. {0} wurden die neuen Daten nicht mehr vom Server geladen.", lastUpdateText), "Keine Internetverbindung", "OK");
          }
        }
        //load from local storage
        var appointments = Data.Appointment.GetAllAppointmentsFromLocal();
        // Rebinding from local storage happens on every path, whether or not the server call ran
        // or succeeded.
        var appointmentListGrouped = Data.AppointmentListGrouped.GetAppointmentList();
        allAppointments.ItemsSource = appointmentListGrouped;
        FlowAppointments.FlowItemsSource = appointments;
        if (Evvonia.Helpers.Settings.IsSearchActive())
        {
          SearchToolbarItem.IconImageSource = "ic_close.png";
        }
        else
        {
          SearchToolbarItem.IconImageSource = "ic_search.png";
        }
        // Locations, tags, categories and in-app purchases are refreshed only when at least one
        // appointment is present. Each refresh runs only if its own update flag is set.
        if (appointments != null && appointments.Count > 0)
        {
          if (Helpers.Settings.NeedUpdateLocations)
          {
            await ConnectionManager.RefreshLocationsFromServer();
          }
          if (Helpers.Settings.NeedUpdateTags)
          {
            await ConnectionManager.RefreshTagsFromServer();
          }
          if (Helpers.Settings.NeedUpdateCategories)
          {
            await ConnectionManager.RefreshCategoriesFromServer();
          }
          if (Helpers.Settings.NeedUpdateInAppPurchases)
          {
            await ConnectionManager.RefreshAvailableInAppPurchasesFromStore();
          }
        }
        else
        {
          // When no appointments are loaded, the event is logged with platform and app version and
          // the same details are shown to the user.
          var platform = CrossDeviceInfo.Current.Platform.ToString();
          Helpers.General.TrackEvent(string.Format("Could not download Appointments {0} {1}", platform, Helpers.Settings.CurrentAppVersion));
          await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(string.Format("Es konnten leider keine Termine geladen werden ({0} {1}). Bitte prüfe Deine Internetverbindung und probiere es später erneut.", platform, Helpers.Settings.CurrentAppVersion), "Keine Termine", "OK");
        }
      }
      catch (Exception)
      {
        Acr.UserDialogs.UserDialogs.Instance.Alert("Bei der Anzeige der Termine ist leider ein Fehler aufgetreten.", "Fehler");
      }
      return true;
    }

    /// <summary>
    /// An ad that cannot be shown is only logged; navigation to the tapped appointment goes ahead
    /// either way.
    /// </summary>
    public void OnItemTapped(object sender, EventArgs e)
    {
      if (Evvonia.Helpers.Settings.ShowInterstitialAdCounterNow)
      {
        if (!adInterstitial.ShowAd())
        {
          //store an entry that the ad could not be shown
          Evvonia.Helpers.General.TrackEvent("Unable to show interstitial ad.");
        }
      }
      // The appointment is read from the list's SelectedItem rather than from the event arguments.
      var appointment = ((ListView)sender).SelectedItem as Data.Appointment;
      Navigation.PushAsync(new AppointmentPage(appointment));
    }

    void OnFlowItemTapped(object sender, ItemTappedEventArgs e)
    {
      // The grid exposes the tapped item through FlowLastTappedItem instead of a selection.
      var appointment = ((FlowListView)sender).FlowLastTappedItem as Data.Appointment;
      Navigation.PushAsync(new AppointmentPage(appointment));
    }


    async void Search_Clicked(object sender, EventArgs e)
    {
      _ = Evvonia.Helpers.Settings.ShowInterstitialAdCounterNow;
      // The same button both opens the search and clears it: an active search is reset to the
      // constructor's "no search" values and the lists are refreshed, otherwise the search page
      // opens modally.
      if (Evvonia.Helpers.Settings.IsSearchActive())
      {
        Evvonia.Helpers.Settings.MySearchTags = null;
        Evvonia.Helpers.Settings.MySearchDate = DateTime.MinValue;
        await RefreshDisplay(false);
      }
      else
      {
        await Navigation.PushModalAsync(new SearchPage());
      }
    }

    async void ShareApp_Clicked(object sender, EventArgs e)
    {
      var shareMessage = new ShareMessage();
      var impressum = new Data.Impressum();
      shareMessage.Title = impressum.Title;
      shareMessage.Text = "In dieser kostenlosen App findest Du die nächsten Spiele die live im Fernsehen oder Stream gezeigt werden:";
      shareMessage.Url = Helpers.Settings.AppDownloadLink;

      await CrossShare.Current.Share(shareMessage);
    }

    async Task<bool> AskForRating()
    {
      // When the due date has passed, it is moved 14 days ahead before the question is asked.
      // Answering either "Ja" or "Später" therefore postpones the next prompt by 14 days; for
      // example, a prompt on the 1st sets the next one for the 15th.
      bool askNow = Evvonia.Helpers.Settings.AskForRatingDate < DateTime.Now;
      if (askNow)
      {
        Evvonia.Helpers.Settings.AskForRatingDate = DateTime.Now.AddDays(14);
        var answer = await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync("Wir würden uns freuen von Dir zu hören. Möchtest Du die App jetzt bewerten?", "Bewertung", "Ja", "Später");
        if (answer)
        {
          await Navigation.PushModalAsync(new RatingPage());
        }
      }
      // Reports whether the prompt was shown, not what the user answered.
      return askNow;
    }
  }
}
