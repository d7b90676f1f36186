/*
 * Checks the rules beneath the jobs directly: version comparison, token expiry, degree formatting,
 * what the feedback sent to the service holds, the data file and draft store, validation order on
 * the send screen, and the refresh and fix-timeout paths. Tests that need the app build a TestApp
 * first so its services are registered in Mvx, then resolve those services or drive the console
 * screens. Typed input of the form fix lat lon [accuracy] stands in for the location source, and
 * WaitFor polls for background work.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using SynoTix.Core.Helpers;
using SynoTix.Core.Model;
using SynoTix.Core.Services;
using SynoTix.Core.ViewModels;
using Xunit;

namespace SynoTix.Tests
{
    /// <summary>The rules, branches and error paths that the jobs rest on.</summary>
    public class RuleTests
    {
        [Theory]
        [InlineData("1.2", "1.2.0", 0)]
        [InlineData("1.10", "1.9", 1)]
        [InlineData("1.0.1", "1.1", -1)]
        [InlineData(null, "1.0", 0)]
        [InlineData("1.x", "1.0", 0)]
        public void CompareVersionNumbersPadsAndTreatsBadInputAsNotNewer(string a, string b, int expected)
        {
            // The shorter version counts as padded with zeros, so 1.2 equals 1.2.0. Parts compare
            // as numbers, so 10 beats 9. Null or non-numeric input compares as equal, so it never
            // reads as newer.
            Assert.Equal(expected, FeedbackDataService.CompareVersionNumbers(a, b));
        }

        [Fact]
        public void TokenReadsExpiredHundredSecondsBeforeItsLifetimeEnds()
        {
            // A token with no expires_in given does not read as expired, and neither does one of
            // 3600 seconds. One of 99 seconds falls inside the 100-second margin and does.
            Assert.False(new OAuthTokenResponse().IsExpired);
            Assert.False(new OAuthTokenResponse { expires_in = 3600 }.IsExpired);
            Assert.True(new OAuthTokenResponse { expires_in = 99 }.IsExpired);
        }

        [Theory]
        [InlineData(52.3702, 4.8952, "52°22'12.7\"N 4°53'42.7\"E")]
        [InlineData(-33.8568, -70.6483, "33°51'24.5\"S 70°38'53.9\"W")]
        [InlineData(10.99999, 0, "11°0'0.0\"N 0°0'0.0\"E")]
        public void DegreeStringHasHemispheresAndCarriesRoundedSeconds(double lat, double lon, string expected)
        {
            // For 52.3702, 0.3702×60 = 22.212 gives 22 minutes, and 0.212×60 = 12.72 rounds to
            // 12.7 seconds. Negative values give S and W. For 10.99999, the seconds of 59.964
            // round to 60.0, which carries into 11°0'0.0".
            Assert.Equal(expected, LatLonHelper.ToDegreeString(lat, lon));
        }

        [Fact]
        public void FeedbackCarriesPartyLocationAndAttachmentOnlyWhenGivenAndRefusalHasItsReason()
        {
            // The app is built only so the services get registered. The messenger holds
            // subscriptions weakly, so the token is kept alive with GC.KeepAlive to the end; a
            // collected token would stop delivering results.
            new TestApp();
            var data = Mvx.Resolve<IFeedbackDataService>();
            var results = new ConcurrentQueue<FeedbackSentMessage>();
            var token = Mvx.Resolve<IMvxMessenger>().Subscribe<FeedbackSentMessage>(results.Enqueue);

            data.SendFeedback(new Feedback { ServiceId = 2, Description = "bare", Lat = 52.1 });
            TestApp.WaitFor(() => results.Count == 1);
            var bare = TestApp.LastFeedback;
            // Feedback with no contact details, a latitude without a longitude and no picture
            // sends null party, locations and attachments, not empty ones.
            Assert.Equal((null, null, null), (bare.party, bare.locations, bare.attachments));

            // A blank email is left out while the phone number alone makes the party present. The
            // location appears once both coordinates are set, and accuracy 12.6 goes out rounded
            // to 13.
            data.SendFeedback(new Feedback { ServiceId = 2, Description = "full", PhoneNumber = "0201234567", Email = " ", Lat = 52.1, Lon = 4.9, Accuracy = 12.6 });
            TestApp.WaitFor(() => results.Count == 2);
            var full = TestApp.LastFeedback;
            Assert.Equal(("0201234567", null), (full.party.phonenumber, full.party.email));
            var location = Assert.Single(full.locations);
            Assert.Equal((52.1, 4.9, 13.0), (location.lat, location.lon, location.accuracy));

            data.SendFeedback(new Feedback { ServiceId = 999, Description = "unknown service" });
            TestApp.WaitFor(() => results.Count == 3);
            Assert.Equal((false, ErrorReasonCode.InvalidInputData), (results.Last().IsSuccessful, results.Last().ErrorCode));
            GC.KeepAlive(token);
        }

        [Fact]
        public void StoreKeepsTheOtherPartAndACorruptFileReadsAsNothing()
        {
            var app = new TestApp();
            var store = Mvx.Resolve<IPersistentDataStoreService>();
            // Settings and feedback share one file. Storing either part keeps the other intact, in
            // both orders.
            store.StoreSettings(new AppSettings { AllowLocationServices = false });
            store.StoreFeedback(new Feedback { Description = "kept" });
            Assert.False(store.GetSettings().AllowLocationServices);
            store.StoreSettings(new AppSettings { AllowLocationServices = true });
            Assert.Equal("kept", store.GetFeedback().Description);

            // A truncated XML file makes both reads return null instead of throwing. A new app on
            // that folder then falls back to location allowed.
            File.WriteAllText(Path.Combine(app.DataFolder, "SynoTixData.xml"), "<PersistentData><Feedback>");
            Assert.Equal((null, null), (store.GetFeedback(), store.GetSettings()));
            Assert.True(new TestApp(app.DataFolder).On<ChooseServiceViewModel>().AllowLocationServices);
        }

        [Fact]
        public void DataServiceHandsOutCopiesAndNewDraftTakesOnlyNameAndEmail()
        {
            new TestApp();
            var data = Mvx.Resolve<IFeedbackDataService>();
            var draft = new Feedback { FirstName = "Anna", LastName = "de Vries", Email = "a@b.nl", PhoneNumber = "1", Description = "x" };
            // Select hands out a copy, so changing it leaves the stored draft as it was until the
            // copy is passed back through InsertOrUpdate, which keeps the Id. A feedback whose Id
            // isn't stored gets a new Id instead.
            data.InsertOrUpdate(draft);
            var copy = data.Select(draft.Id);
            copy.Description = "changed";
            Assert.Equal("x", data.Select(draft.Id).Description);
            data.InsertOrUpdate(copy);
            Assert.Equal(("changed", draft.Id), (data.Select(draft.Id).Description, copy.Id));

            var unknown = new Feedback { Id = "unknown" };
            data.InsertOrUpdate(unknown);
            Assert.NotEqual("unknown", unknown.Id);
            Assert.Null(data.Select("unknown"));

            // A new draft made from an existing one takes only first name, last name and email.
            var next = data.CreateNewFeedback(draft.Id);
            Assert.Equal(("Anna", "de Vries", "a@b.nl", null, null), (next.FirstName, next.LastName, next.Email, next.PhoneNumber, next.Description));
        }

        [Fact]
        public void SendScreenShowsTheFirstRuleThatFails()
        {
            var app = new TestApp();
            var screen = app.OpenSendScreen();
            var text = screen.LocalizedString;
            // Errors appear in a fixed order: missing description, then email, then phone, so each
            // correction reveals the next. The number +31 20 123-4567 passes with its plus, spaces
            // and dash, and a description of one space counts as missing again.
            app.Type("Email=nope", "PhoneNumber=x");
            Assert.Equal(text["CommentIsMandatory"], screen.ErrorMessage);
            app.Type("Description=Leak");
            Assert.Equal(text["InvalidEmailAddress"], screen.ErrorMessage);
            app.Type("Email=anna@example.nl");
            Assert.Equal(text["InvalidPhoneNumber"], screen.ErrorMessage);
            app.Type("PhoneNumber=+31 20 123-4567");
            Assert.Equal((null, true), (screen.ErrorMessage, screen.Valid));
            app.Type("Description= ");
            Assert.False(screen.SendCommand.CanExecute(null));
        }

        [Fact]
        public void RefreshRunsOnceAtATimeFindsNoServicesAndAFailedFixEndsOnlyARefresh()
        {
            var app = new TestApp();
            var screen = app.On<ChooseServiceViewModel>();
            var text = screen.LocalizedString;
            // Refresh is disabled while the search begun at start is running. A fix at 0, 0 lies
            // in no service area, giving the no-services error.
            Assert.False(screen.RefreshServicesCommand.CanExecute(null));
            app.FindServices("fix 0 0");
            Assert.Equal((false, text["ErrorNoServices"]), (screen.HasServices, screen.ErrorMessage));

            // A NaN fix outside a refresh leaves the earlier latitude 0 in place. Inside a
            // refresh, the same fix ends that refresh with the location-or-network error.
            app.Type("fix NaN NaN");
            Assert.Equal(0, screen.Lat);
            app.Type("RefreshServicesCommand", "fix NaN NaN");
            Assert.Equal((false, text["ErrorNoServicesLocationOrNetworkError"]), (screen.IsRefreshingServices, screen.ErrorMessage));
        }

        [Fact]
        public void NoFixGoesFromFineToCoarseToTimeoutError()
        {
            var screen = new TestApp().On<ChooseServiceViewModel>();
            // With no fix typed, the search is still running after 16 seconds. The longer WaitFor
            // then lets it end with the error that a timeout gives.
            Thread.Sleep(16000);
            Assert.True(screen.IsRefreshingServices);
            TestApp.WaitFor(() => !screen.IsRefreshingServices, 20);
            Assert.Equal(screen.LocalizedString["ErrorNoServicesLocationOrNetworkError"], screen.ErrorMessage);
        }

        [Fact]
        public void InaccurateFixAtTimeoutIsPositionUnavailable()
        {
            var app = new TestApp();
            // A fix with accuracy 6000 still lists services at once. When a later refresh gets
            // nothing better in time, that fix counts as position unavailable and the refresh ends
            // with the location-or-network error.
            var screen = app.FindServices("fix 52.3702 4.8952 6000");
            Assert.True(screen.HasServices);
            app.Type("RefreshServicesCommand");
            TestApp.WaitFor(() => !screen.IsRefreshingServices, 20);
            Assert.Equal(screen.LocalizedString["ErrorNoServicesLocationOrNetworkError"], screen.ErrorMessage);
        }
    }
}
