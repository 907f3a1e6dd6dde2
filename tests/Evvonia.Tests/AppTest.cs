/*
 * A base class that runs each app test against the sample feeds, one test at a time under the
 * assembly attribute, because the tests share the static Server, the console and one settings
 * file. The static constructor sets SETTINGS_FILE before anything touches CrossSettings.Current,
 * whose initializer reads that variable only once, and starts the feed server for the whole run.
 * Each test's constructor deletes the settings file, sends Console output into Output and empties
 * Console input, and Dispose puts the console back. The helpers find pages, buttons, list rows and
 * toolbar items by type or text and fire them through Host.Run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using DataServer;
using Phone;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Evvonia.Tests
{
    /// <summary>
    /// Each test starts from empty settings with the sample feeds served, and works the app as a
    /// user does through the phone stand-in; alerts are answered with the lines given to Answer.
    /// </summary>
    public abstract class AppTest : IDisposable
    {
        /// <summary>
        /// The process id keeps two test processes running at once from sharing one file.
        /// </summary>
        static readonly string settingsFile = Path.Combine(Path.GetTempPath(), $"evvonia-tests-{Environment.ProcessId}.json");
        /// <summary>
        /// Static and writable so a test can close it and start a new listener in its place.
        /// </summary>
        protected static HttpListener Server;
        /// <summary>
        /// Taken when the test object is made, so Dispose restores whatever writer was current
        /// before Output took over.
        /// </summary>
        readonly TextWriter console = Console.Out;
        protected readonly StringWriter Output = new StringWriter();

        static AppTest()
        {
            // Must come first: the settings stub picks its file from this variable when
            // CrossSettings is first used, and never again.
            Environment.SetEnvironmentVariable("SETTINGS_FILE", settingsFile);
            Server = FeedServer.Start(FeedServer.Folder, FeedServer.Port);
        }

        protected AppTest()
        {
            // File.Delete does not throw when the file is missing; the settings stub sees that the
            // file is gone and starts from an empty store.
            File.Delete(settingsFile);
            Console.SetOut(Output);
            // With no lines, input is an empty reader, so nothing Answer set in an earlier test is
            // read here.
            Answer();
        }

        public void Dispose()
        {
            Console.SetOut(console);
        }

        protected static void Answer(params string[] lines)
        {
            // Joined with "\n" so each string comes back from a separate Console.ReadLine, in the
            // order given.
            Console.SetIn(new StringReader(string.Join("\n", lines)));
        }

        protected static App Start() => Host.Start();

        protected static T Tab<T>() where T : Page
        {
            // This assumes MainPage is a NavigationPage whose root is the TabbedPage, and Single
            // throws unless exactly one tab has type T.
            var tabs = (TabbedPage)((NavigationPage)Host.App.MainPage).RootPage;
            var page = tabs.Children.OfType<T>().Single();
            Host.Run(() => tabs.CurrentPage = page);
            return page;
        }

        /// <summary>
        /// Assert.IsType wants the exact type, so a page derived from T fails.
        /// </summary>
        protected static T Shown<T>() where T : Page => Assert.IsType<T>(Host.ShownPage);

        protected static string Screen() => string.Join("\n", Host.Screen());

        /// <summary>
        /// A depth-first walk that yields each matching element before its own descendants.
        /// </summary>
        protected static IEnumerable<T> All<T>(Element root) where T : Element
        {
            var children = ((IElementController)root).LogicalChildren.ToList();
            if (root is ListView list)
            {
                // OfType drops a Header or Footer that is null or not an Element, so only real
                // views are walked.
                children.AddRange(new[] { list.Header, list.Footer }.OfType<Element>());
            }
            foreach (var child in children)
            {
                if (child is T match)
                {
                    yield return match;
                }
                foreach (var inner in All<T>(child))
                {
                    yield return inner;
                }
            }
        }

        protected static void Click(Element root, string text)
        {
            // Single throws when no visible button has this text or when more than one does.
            var button = All<Button>(root).Single(b => b.Text == text && Visible(b));
            Host.Run(() => ((IButtonController)button).SendClicked());
        }

        static bool Visible(Element element)
        {
            // True only when the element and each of its ancestors that is a VisualElement has
            // IsVisible set; for example, a visible button in a hidden StackLayout is false.
            // Non-visual parents are passed over, and the null past the root ends the walk with
            // true.
            return element == null || (!(element is VisualElement visual) || visual.IsVisible) && Visible(element.Parent);
        }

        protected static void Toolbar(Page page, string text)
        {
            var item = page.ToolbarItems.Single(t => t.Text == text);
            Host.Run(() => ((IMenuItemController)item).Activate());
        }

        protected static void TapRow(ListView list, int group, int row)
        {
            // group is the index of the group and row the index within it, both counted from zero.
            Host.Run(() => list.NotifyRowTapped(group, row, null));
        }

        /// <summary>Taps the first row of a grouped list whose item matches.</summary>
        protected static void TapRow<T>(ListView list, Func<T, bool> match)
        {
            // ItemsSource must be a sequence of groups of T, or the cast throws.
            var groups = ((IEnumerable<IEnumerable<T>>)list.ItemsSource).Select(g => g.ToList()).ToList();
            var group = groups.FindIndex(g => g.Any(match));
            // With no match FindIndex gives -1, so groups[-1] throws ArgumentOutOfRangeException
            // rather than tapping nothing.
            TapRow(list, group, groups[group].FindIndex(i => match(i)));
        }

        protected static AppointmentPage OpenMatch(string subject)
        {
            // Opens the appointment from the grouped list on the appointments tab and expects its
            // detail page to be shown.
            TapRow<Data.Appointment>(Tab<AppointmentsPage>().FindByName<ListView>("allAppointments"), a => a.Subject == subject);
            return Shown<AppointmentPage>();
        }

        /// <summary>Leaves in the cached feed only the matches that keep holds true for.</summary>
        protected static void KeepCachedMatches(Func<DateTime, string, bool> keep)
        {
            var feed = Evvonia.Helpers.Settings.AppointmentsXML;
            // Matched by local name, so fields in the item namespace that Feeds writes are found;
            // a missing field gives null.
            string Field(XElement item, string name) => item.Elements().FirstOrDefault(e => e.Name.LocalName == name)?.Value;
            // A StartDate that does not parse is passed to keep as DateTime.MinValue, and missing
            // Tags as "".
            feed.Descendants("item").Where(i => !keep(DateTime.TryParse(Field(i, "StartDate"), out var start) ? start : DateTime.MinValue, Field(i, "Tags") ?? "")).ToList().Remove();
            // Written back so that the app reads the trimmed feed from settings.
            Evvonia.Helpers.Settings.AppointmentsXML = feed;
        }

        protected static void Back() => Host.Run(() => Host.App.MainPage.SendBackButtonPressed());

        protected static void Tap(View view)
        {
            // Assumes the view's first gesture recognizer is a TapGestureRecognizer; the cast
            // throws otherwise.
            Host.Run(() => ((TapGestureRecognizer)view.GestureRecognizers[0]).SendTapped(view));
        }
    }
}
