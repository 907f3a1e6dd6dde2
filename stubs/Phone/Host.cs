/*
 * Stand-in for the phone that hosts the app: it does the platform project's part (Forms init,
 * DependencyService registrations, LoadApplication), shows the alerts the pages raise and takes
 * their answers from the console (a line naming the button; no input means cancel), hands shared
 * pictures to the share stand-in, and writes what the screen shows instead of drawing it.
 * Started alone it serves the sample feeds, starts the app, lets the shown page appear, writes the
 * screen and ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using DataServer;
using Evvonia;
using Plugin.Share;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public static class Host
    {
        static readonly MainLoop loop = new MainLoop();
        static bool initialized;

        public static App App { get; private set; }

        static void Main()
        {
            try
            {
                FeedServer.Start(FeedServer.Folder, FeedServer.Port);
            }
            catch (HttpListenerException)
            {
                Console.WriteLine($"[Phone] a data server already answers on port {FeedServer.Port}");
            }
            Start();
            foreach (var line in Screen())
            {
                Console.WriteLine(line);
            }
        }

        public static void Init()
        {
            if (initialized)
            {
                return;
            }
            initialized = true;
            Device.PlatformServices = new AndroidPlatform(loop);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.Register<Ads.IAdInterstitial, AdInterstitial>();
            MessagingCenter.Subscribe<Page, AlertArguments>(typeof(Host), Page.AlertSignalName, (page, alert) => Answer(alert));
            MessagingCenter.Subscribe<ImageSource>(typeof(Host), "Share", picture => CrossShare.Current.SharePicture(picture));
        }

        /// <summary>Loads the application, sends start and lets the shown page appear.</summary>
        public static App Start()
        {
            Init();
            Run(() =>
            {
                App = new App();
                ShowPages(App);
                App.DescendantAdded += (sender, e) => ShowPages(e.Element);
                App.ModalPushing += (sender, e) => ShowPages(e.Modal);
                App.ModalPushed += (sender, e) => Swap(App.MainPage.Navigation.ModalStack.Reverse().Skip(1).FirstOrDefault() ?? App.MainPage, e.Modal);
                App.ModalPopped += (sender, e) => Swap(e.Modal, App.MainPage.Navigation.ModalStack.LastOrDefault() ?? App.MainPage);
                App.SendStart();
                App.MainPage.SendAppearing();
            });
            return App;
        }

        /// <summary>Does a user's action on the main thread and waits until the app is done with it.</summary>
        public static void Run(Action action)
        {
            // A real phone sets no limit; here an action whose async work is not done within 60
            // seconds ends in a TimeoutException.
            loop.Run(action, TimeSpan.FromSeconds(60));
        }

        /// <summary>The page on top: the last modal page, else the main page, down to its shown child.</summary>
        public static Page ShownPage
        {
            get
            {
                var page = App.MainPage.Navigation.ModalStack.LastOrDefault() ?? App.MainPage;
                while (page is IPageContainer<Page> container && container.CurrentPage != null)
                {
                    page = container.CurrentPage;
                }
                return page;
            }
        }

        /// <summary>What the screen shows: title, tabs, toolbar, and the shown page's texts, buttons and rows.</summary>
        public static List<string> Screen()
        {
            var lines = new List<string>();
            var main = App.MainPage is NavigationPage navigation ? navigation.CurrentPage : App.MainPage;
            if (main is TabbedPage tabs)
            {
                lines.Add($"== {tabs.Title} ==");
                lines.Add("Tabs: " + string.Join(" ", tabs.Children.Select(c => c == tabs.CurrentPage ? $"[{c.Title}]" : c.Title)));
            }
            var page = ShownPage;
            lines.Add($"-- {page.Title} --");
            if (page.ToolbarItems.Count > 0)
            {
                lines.Add("Toolbar: " + string.Join(" | ", page.ToolbarItems.Select(t => t.Text)));
            }
            Write(page, lines, "");
            return lines;
        }

        static void Write(Element element, List<string> lines, string indent)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            switch (element)
            {
                case Ads.AdBanner banner:
                    lines.Add($"{indent}(Werbung {banner.Size})");
                    return;
                case Label label when !string.IsNullOrWhiteSpace(label.Text):
                    lines.Add(indent + label.Text);
                    return;
                case Button button:
                    lines.Add($"{indent}[{button.Text}]");
                    return;
                case Image image when image.Source is UriImageSource uri:
                    lines.Add($"{indent}(Bild {uri.Uri})");
                    return;
                case Picker picker:
                    lines.Add($"{indent}Auswahl: {picker.SelectedItem} ({picker.Items.Count} Einträge)");
                    return;
                case Switch toggle:
                    lines.Add($"{indent}Schalter: {(toggle.IsToggled ? "an" : "aus")}");
                    return;
                case Slider slider:
                    lines.Add($"{indent}Regler: {slider.Value}");
                    return;
                case ListView list:
                    WriteRows(list, lines, indent);
                    return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                Write(child, lines, indent);
            }
        }

        static void WriteRows(ListView list, List<string> lines, string indent)
        {
            if (list.Header is View header)
            {
                Write(header, lines, indent);
            }
            foreach (var entry in list.ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>())
            {
                if (list.IsGroupingEnabled)
                {
                    WriteCell(list, list.GroupHeaderTemplate, entry, lines, indent + "# ");
                    foreach (var item in (IEnumerable)entry)
                    {
                        WriteCell(list, list.ItemTemplate, item, lines, indent + "  - ");
                    }
                }
                else
                {
                    WriteCell(list, list.ItemTemplate, entry, lines, indent + "  - ");
                }
            }
            if (list.Footer is View footer)
            {
                Write(footer, lines, indent);
            }
        }

        static void WriteCell(ListView list, DataTemplate template, object item, List<string> lines, string indent)
        {
            var cell = ((template as DataTemplateSelector)?.SelectTemplate(item, list) ?? template)?.CreateContent() as Cell;
            if (cell == null)
            {
                lines.Add(indent + item);
                return;
            }
            cell.BindingContext = item;
            var row = new List<string>();
            if (cell is ViewCell viewCell)
            {
                Write(viewCell.View, row, "");
            }
            else if (cell is TextCell textCell)
            {
                row.Add(textCell.Text);
            }
            lines.Add(indent + string.Join(" · ", row));
        }

        static void Swap(Page leaving, Page coming)
        {
            leaving?.SendDisappearing();
            coming?.SendAppearing();
        }

        static void Answer(AlertArguments alert)
        {
            var buttons = new[] { alert.Accept, alert.Cancel }.Where(b => b != null);
            Console.WriteLine($"[Alert] {alert.Title}: {alert.Message} [{string.Join(" | ", buttons)}]");
            var line = Console.In.ReadLine()?.Trim();
            // Only a line that matches the Accept text, ignoring case, accepts; an empty or
            // unmatched line gives Cancel, and so does any line when the alert has no Accept
            // button.
            var accepted = alert.Accept != null && string.Equals(line, alert.Accept, StringComparison.OrdinalIgnoreCase);
            Console.WriteLine($"[Alert] -> {(accepted ? alert.Accept : alert.Cancel)}");
            alert.SetResult(accepted);
        }

        // The phone draws every page that is shown, which lets the page raise alerts, and lets a
        // page appear when it comes to the front and disappear when it leaves it.
        static void ShowPages(Element element)
        {
            if (element is Page page && !page.IsPlatformEnabled)
            {
                page.IsPlatformEnabled = true;
                if (page is NavigationPage navigation)
                {
                    var current = navigation.CurrentPage;
                    navigation.Pushed += (sender, e) => Swap(current, current = e.Page);
                    navigation.Popped += (sender, e) => Swap(e.Page, current = navigation.CurrentPage);
                }
                else if (page is TabbedPage tabs)
                {
                    var current = tabs.CurrentPage;
                    tabs.CurrentPageChanged += (sender, e) => Swap(current, current = tabs.CurrentPage);
                }
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                ShowPages(child);
            }
        }
    }

    class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    class AdInterstitial : Ads.IAdInterstitial
    {
        public bool ShowAd()
        {
            Console.WriteLine("[Ad] interstitial shown");
            return true;
        }
    }
}
