/*
 * A modal search-filter page where the user picks up to 20 tags, chooses one day from the local
 * appointments (or all days) and sets two favorite toggles. The constructor reads the saved filter
 * values from Helpers.Settings and fills the date picker. Typing in the search bar filters allTags
 * into choices, and SetTeamProposals shows the matches in ten fixed slots. Tapping a slot moves
 * that tag from allTags into mySearchTags. Search_Clicked saves the picks back to Settings and
 * closes the modal, ClearSearch_Clicked saves defaults, and Cancel_Clicked closes without saving.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Acr.UserDialogs;
using Evvonia.Data;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evvonia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchPage : ContentPage
    {
        /// <summary>
        /// Tags still available for picking; a tag tapped in AddSelectedTeam is removed here, and
        /// ClearSelectedTeams_Clicked reloads the full list.
        /// </summary>
        List<Tag> allTags;
        /// <summary>
        /// Deferred LINQ query over allTags, or null when the search text is blank; every Count()
        /// or ElementAt() call runs the filter again against the current allTags.
        /// </summary>
        IEnumerable<Tag> choices;
        /// <summary>
        /// Selected tag names; both null and an empty list mean no tag filter, shown as "Alle
        /// Teams".
        /// </summary>
        List<string> mySearchTags = null;

        public SearchPage()
        {
            InitializeComponent();

            FavoriteLocationsOnly.IsToggled = Helpers.Settings.ShowFilteredByLocation;
            FavoriteCategoriesOnly.IsToggled = Helpers.Settings.ShowFilteredByCategory;

            allTags = Tag.GetAllTagsFromLocal(false);
            mySearchTags = Helpers.Settings.MySearchTags;

            MySelectedTeams.Text = ListToString(mySearchTags);
            // The clear button is shown only when at least one tag is already selected.
            ClearSelectedTeams.IsVisible = mySearchTags != null && mySearchTags.Count() > 0;

            var appointments = Appointment.GetAllAppointmentsFromLocal(false, false, false, DateTime.MinValue);
            SelectedDate.Items.Clear();
            if (appointments.Count() > 0)
            {
                var culture = new System.Globalization.CultureInfo("de-DE");
                // The last appointment's start date is taken as the latest day the picker offers.
                DateTime maxDate = appointments.ElementAt(appointments.Count() - 1).StartDate;
                // Picker index layout: 0 is all dates, and index n is today plus n-1 days; the
                // restore step below and Search_Clicked both rely on this mapping. Example:
                // maxDate four days ahead gives six items, all, today, tomorrow, the day after,
                // today+3 and today+4.
                SelectedDate.Items.Add("Alle Termine");
                SelectedDate.Items.Add(string.Format("Heute ({0})", DateTime.Today.ToString("dddd, dd. MMMM yyyy", culture)));
                // The nested checks add only days up to maxDate, so a maxDate before tomorrow
                // leaves just "Alle Teams"-style "Alle Termine" and today.
                if (maxDate >= DateTime.Today.AddDays(1))
                {
                    SelectedDate.Items.Add(string.Format("Morgen ({0})", DateTime.Today.AddDays(1).ToString("dddd, dd. MMMM yyyy", culture)));
                    if (maxDate >= DateTime.Today.AddDays(2))
                    {
                        SelectedDate.Items.Add(string.Format("Übermorgen ({0})", DateTime.Today.AddDays(2).ToString("dddd, dd. MMMM yyyy", culture)));
                        for (DateTime date = DateTime.Today.AddDays(3); date <= maxDate; date = date.AddDays(1))
                        {
                            SelectedDate.Items.Add(string.Format("{0}", date.ToString("dddd, dd. MMMM yyyy", culture)));
                        }
                    }
                }
            }
            // A saved date before today, including DateTime.MinValue stored for "all dates",
            // selects index 0.
            if (Helpers.Settings.MySearchDate < DateTime.Today.ToLocalTime())
            {
                SelectedDate.SelectedIndex = 0;
            }
            else
            {
                // Example: a saved date two days ahead gives TotalDays 2, so index 3, the day
                // after tomorrow; the int cast drops any fractional day.
                var itemIndex = (int)(Helpers.Settings.MySearchDate - DateTime.Today.ToLocalTime()).TotalDays + 1;
                if (itemIndex > SelectedDate.Items.Count())
                {
                    SelectedDate.SelectedIndex = 0;
                }
                else
                {
                    SelectedDate.SelectedIndex = itemIndex;
                }
            }
        }

        private void SearchBar_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Blank text clears choices and hides all ten slots plus the "more" marker.
            if (string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                choices = null;

                TeamProposal1.IsVisible = false;
                TeamProposal2.IsVisible = false;
                TeamProposal3.IsVisible = false;
                TeamProposal4.IsVisible = false;
                TeamProposal5.IsVisible = false;
                TeamProposal6.IsVisible = false;
                TeamProposal7.IsVisible = false;
                TeamProposal8.IsVisible = false;
                TeamProposal9.IsVisible = false;
                TeamProposal10.IsVisible = false;
                TeamProposalMore.IsVisible = false;
                return;
            }

            // Case-insensitive substring match, sorted by name; "ber" matches both "Berlin" and
            // "Oberhausen".
            choices = allTags.Where(fi => fi.TagName.IndexOf(e.NewTextValue, StringComparison.OrdinalIgnoreCase) >= 0).OrderBy(fi => fi.TagName);

            SetTeamProposals();
        }

        private void SetTeamProposals()
        {
            SetTeamProposal(0, TeamProposal1, TeamProposal1Name, TeamProposal1Image);
            SetTeamProposal(1, TeamProposal2, TeamProposal2Name, TeamProposal2Image);
            SetTeamProposal(2, TeamProposal3, TeamProposal3Name, TeamProposal3Image);
            SetTeamProposal(3, TeamProposal4, TeamProposal4Name, TeamProposal4Image);
            SetTeamProposal(4, TeamProposal5, TeamProposal5Name, TeamProposal5Image);
            SetTeamProposal(5, TeamProposal6, TeamProposal6Name, TeamProposal6Image);
            SetTeamProposal(6, TeamProposal7, TeamProposal7Name, TeamProposal7Image);
            SetTeamProposal(7, TeamProposal8, TeamProposal8Name, TeamProposal8Image);
            SetTeamProposal(8, TeamProposal9, TeamProposal9Name, TeamProposal9Image);
            SetTeamProposal(9, TeamProposal10, TeamProposal10Name, TeamProposal10Image);
            // The "more" marker shows whenever the tenth slot is filled, so it also appears when
            // there are exactly ten matches.
            TeamProposalMore.IsVisible = TeamProposal10.IsVisible;
        }

        /// <summary>
        /// count is the zero-based position in choices that this slot displays; the slot stays
        /// hidden when no match exists at that position.
        /// </summary>
        private void SetTeamProposal(int count, StackLayout sl, Label lbl, Image img)
        {
            if (choices == null)
            {
                sl.IsVisible = false;
                return;
            }
            if (count < choices.Count())
            {
                sl.IsVisible = true;
                lbl.Text = choices.ElementAt(count).TagName;
                img.Source = choices.ElementAt(count).Thumbnail;
            }
            else
            {
                sl.IsVisible = false;
            }
        }

        async void OnTeamProposal1Tapped(object sender, EventArgs e)
        {
            await AddSelectedTeam(0);
        }
        async void OnTeamProposal2Tapped(object sender, EventArgs e)
        {
            await AddSelectedTeam(1);
        }
        async void OnTeamProposal3Tapped(object sender, EventArgs e)
        {
            await AddSelectedTeam(2);
        }
        async void OnTeamProposal4Tapped(object sender, EventArgs e)
        {
            await AddSelectedTeam(3);
        }
        async void OnTeamProposal5Tapped(object sender, EventArgs e)
        {
            await AddSelectedTeam(4);
        }
        async void OnTeamProposal6Tapped(object sender, EventArgs e)
        {
            await AddSelectedTeam(5);
        }
        async void OnTeamProposal7Tapped(object sender, EventArgs e)
        {
            await AddSelectedTeam(6);
        }
        async void OnTeamProposal8Tapped(object sender, EventArgs e)
        {
            await AddSelectedTeam(7);
        }
        async void OnTeamProposal9Tapped(object sender, EventArgs e)
        {
            await AddSelectedTeam(8);
        }
        async void OnTeamProposal10Tapped(object sender, EventArgs e)
        {
            await AddSelectedTeam(9);
        }
        /// <summary>
        /// Refuses with an alert once 20 tags are chosen. Otherwise it adds the tapped tag's name,
        /// removes that Tag from allTags and re-runs the filter with the current search text, so
        /// the picked tag leaves the slots and later matches move up. The tap handlers ignore the
        /// bool result.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> AddSelectedTeam(int choice)
        {
            int count = mySearchTags == null ? 0 : mySearchTags.Count();
            if (count >= 20)
            {
                await UserDialogs.Instance.AlertAsync(string.Format("Du hast bereits {0} Teams ausgewählt.", count.ToString()), "Maximum erreicht", "OK");
                return false;
            }
            if (mySearchTags == null)
            {
                mySearchTags = new List<string>();
            }
            // The item must be read before allTags.Remove, because choices is a live query over
            // allTags and its positions shift once the tag is removed.
            var item = choices.ElementAt(choice);
            mySearchTags.Add(item.TagName);
            MySelectedTeams.Text = ListToString(mySearchTags);
            allTags.Remove(item);
            choices = allTags.Where(fi => fi.TagName.IndexOf(TeamSearchBar.Text, StringComparison.OrdinalIgnoreCase) >= 0).OrderBy(fi => fi.TagName);
            SetTeamProposals();
            if (!ClearSelectedTeams.IsVisible)
            {
                ClearSelectedTeams.IsVisible = true;
            }
            return true;
        }

        /// <summary>
        /// Joins the names with ", ", so ["A", "B"] becomes "A, B"; a null or empty list yields
        /// "Alle Teams".
        /// </summary>
        private string ListToString(List<string> myList)
        {
            string str = string.Empty;
            if (myList == null || myList.Count() == 0)
            {
                str = "Alle Teams";
            }
            else
            {
                foreach (string s in myList)
                {
                    if (string.IsNullOrEmpty(str))
                    {
                        str = s;
                    }
                    else
                    {
                        str += ", " + s;
                    }
                }
            }
            return str;
        }

        private void ClearSelectedTeams_Clicked(object sender, EventArgs e)
        {
            // Reloading brings back every tag that earlier picks removed, so they can appear as
            // proposals again.
            allTags = Tag.GetAllTagsFromLocal(false);
            if (string.IsNullOrWhiteSpace(TeamSearchBar.Text))
            {
                choices = null;
            }
            else
            {
                choices = allTags.Where(fi => fi.TagName.IndexOf(TeamSearchBar.Text, StringComparison.OrdinalIgnoreCase) >= 0).OrderBy(fi => fi.TagName);
            }
            mySearchTags.Clear();
            MySelectedTeams.Text = ListToString(mySearchTags);
            SetTeamProposals();
            ClearSelectedTeams.IsVisible = false;
        }

        async void Search_Clicked(object sender, EventArgs e)
        {
            Helpers.Settings.ShowFilteredByCategory = FavoriteCategoriesOnly.IsToggled;
            Helpers.Settings.ShowFilteredByLocation = FavoriteLocationsOnly.IsToggled;
            Helpers.Settings.MySearchTags = mySearchTags;
            // Index 0 is saved as DateTime.MinValue, meaning no date filter; any other index n
            // becomes today plus n-1 days, so index 3 saves today+2.
            if (SelectedDate.SelectedIndex == 0)
            {
                Helpers.Settings.MySearchDate = DateTime.MinValue;
            }
            else
            {
                Helpers.Settings.MySearchDate = DateTime.Today.AddDays(SelectedDate.SelectedIndex - 1);
            }
            await Navigation.PopModalAsync();
        }

        async void ClearSearch_Clicked(object sender, EventArgs e)
        {
            // Resets every filter to its default: both favorite toggles on, no tags and no date.
            Helpers.Settings.ShowFilteredByCategory = true;
            Helpers.Settings.ShowFilteredByLocation = true;
            Helpers.Settings.MySearchTags = null;
            Helpers.Settings.MySearchDate = DateTime.MinValue;
            await Navigation.PopModalAsync();
        }

        async void Cancel_Clicked(object sender, EventArgs e)
        {
            // Closes without writing anything, so changes made on this page are dropped.
            await Navigation.PopModalAsync();
        }
    }
}
