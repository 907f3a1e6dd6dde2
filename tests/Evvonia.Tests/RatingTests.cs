/*
 * Covers the rating prompt. Once Settings.AskForRatingDate has passed, the app raises an alert and
 * the queued Answer decides what follows. A yes shows RatingPage, whose like button opens the
 * store link and whose dislike button opens the feedback site; either choice sets the date to
 * DateTime.MaxValue so the prompt never returns. A later answer pushes the date about two weeks
 * out. The last test only checks the welcome labels of the two template pages.
 */
using System;
using Evvonia.Helpers;
using Phone;
using Xunit;

namespace Evvonia.Tests
{
    public class RatingTests : AppTest
    {
        [Fact]
        public void PastTheAskDateTheAppAsksAndALikeOpensTheStore()
        {
            Settings.AskForRatingDate = DateTime.Today.AddDays(-1);
            // The answer is queued before Start because the prompt comes up while the app starts.
            Answer("Ja");
            Start();

            Assert.Contains("[Alert] Bewertung: Wir würden uns freuen von Dir zu hören. Möchtest Du die App jetzt bewerten? [Ja | Später]", Output.ToString());
            var rating = Shown<RatingPage>();
            Click(rating, "App gefällt mir gut!");
            Assert.Contains("[Open] https://apps.example/android/fussball", Output.ToString());
            Assert.Equal(DateTime.MaxValue, Settings.AskForRatingDate);
            Click(rating, "Jetzt nicht bewerten");
            Assert.IsType<AppointmentsPage>(Host.ShownPage);
        }

        [Fact]
        public void ADislikeOpensTheFeedbackSiteAndLaterWaitsTwoWeeks()
        {
            Start();
            // The date is set while another tab is shown, so switching back to the list is what
            // triggers the check.
            Tab<InfoPage>();
            Settings.AskForRatingDate = DateTime.Today.AddDays(-1);
            Answer("Später");
            Tab<AppointmentsPage>();
            Assert.IsType<AppointmentsPage>(Host.ShownPage);
            // More than 13 days ahead stands for the two-week delay.
            Assert.True(Settings.AskForRatingDate > DateTime.Now.AddDays(13));

            Settings.AskForRatingDate = DateTime.Today.AddDays(-1);
            Answer("Ja");
            Tab<InfoPage>();
            Tab<AppointmentsPage>();
            Click(Shown<RatingPage>(), "App gefällt mir nicht so gut!");

            Assert.Contains("[Open] https://fussball.example/feedback", Output.ToString());
            Assert.Equal(DateTime.MaxValue, Settings.AskForRatingDate);
            Assert.IsType<AppointmentsPage>(Host.ShownPage);
        }

        [Fact]
        public void TheTemplatePagesShowTheirWelcome()
        {
            Start();
            Assert.Equal("Welcome to Xamarin.Forms!", Assert.IsType<Xamarin.Forms.Label>(((Xamarin.Forms.StackLayout)new MainPage().Content).Children[0]).Text);
            Assert.Equal("Welcome to Xamarin Forms!", Assert.IsType<Xamarin.Forms.Label>(new EvvoniaPage().Content).Text);
        }
    }
}
