/*
 * Stand-in for Acr.UserDialogs. Alerts and confirms hand on to Xamarin.Forms' own Page.DisplayAlert
 * on the page that is shown, so the platform answers them; with no page shown they are written to
 * the output and answered at once. Toasts and the loading text are written to the output.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Acr.UserDialogs
{
    public class UserDialogs
    {
        public static UserDialogs Instance { get; } = new UserDialogs();

        public void Alert(string message, string title = null, string okText = null)
        {
            _ = AlertAsync(message, title, okText);
        }

        public Task AlertAsync(string message, string title = null, string okText = null)
        {
            var page = ShownPage();
            if (page == null)
            {
                Console.WriteLine($"[Alert] {title}: {message}");
                return Task.CompletedTask;
            }
            return page.DisplayAlert(title, message, okText ?? "OK");
        }

        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null)
        {
            var page = ShownPage();
            if (page == null)
            {
                Console.WriteLine($"[Confirm] {title}: {message}");
                return Task.FromResult(false);
            }
            return page.DisplayAlert(title, message, okText ?? "OK", cancelText ?? "Abbrechen");
        }

        public void Toast(string message, TimeSpan? dismissTimer = null)
        {
            Console.WriteLine($"[Toast] {message}");
        }

        public void ShowLoading(string title = null)
        {
            Console.WriteLine($"[Loading] {title}");
        }

        public void HideLoading()
        {
            Console.WriteLine("[Loading] done");
        }

        static Page ShownPage()
        {
            var page = Application.Current?.MainPage;
            if (page == null)
            {
                return null;
            }
            page = page.Navigation.ModalStack.LastOrDefault() ?? page;
            while (page is IPageContainer<Page> container && container.CurrentPage != null)
            {
                page = container.CurrentPage;
            }
            return page;
        }
    }
}
