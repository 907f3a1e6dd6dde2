/*
 * Displays a given address in an embedded WebView, under a caller-supplied page title.
 */
using System;
using Xamarin.Forms;

namespace Evvonia
{
    public partial class WebSitePage : ContentPage
    {
        public WebSitePage(string pageTitle, Uri url)
        {
            // This creates web from the XAML, so it must run before SetData reads web.
            InitializeComponent();
            SetData(pageTitle, url);
        }

        public void SetData(string pageTitle, Uri url)
        {
            Title = pageTitle;
            web.Source = url;
        }
    }
}
