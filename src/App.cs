/*
 * Sets up the app: the constructor loads settings and shows RootPage in a NavigationPage styled by
 * App.xaml, and OnStart starts App Center and then logs a start event.
 */
using System;
using Evvonia.Helpers;
using Xamarin.Forms;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Plugin.DeviceInfo;

namespace Evvonia
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();

            // Defaults load before the root page is constructed.
            Settings.SetDefaultsFromFile(true);

            MainPage = new NavigationPage(new RootPage());
        }

        protected override void OnStart()
        {
            // Runs before the tracking below; App Center picks each platform's key by its ios= or
            // android= prefix.
            AppCenter.Start("ios=YOUR_IOS_APP_SECRET;" +
                           "android=YOUR_ANDROID_APP_SECRET",
                           typeof(Analytics), typeof(Crashes));

            // If reading the version or platform throws, a plain start event is logged instead.
            try
            {
                General.TrackEvent($"Application Start {Settings.CurrentAppVersion} on {CrossDeviceInfo.Current.Platform.ToString()} "); 
            }
            catch (Exception)
            {
                General.TrackEvent("Start Application");
            }
        }       

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }
    }
}
