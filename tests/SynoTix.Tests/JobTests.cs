using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Android.Gms.Location;
using Android.Locations;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Exceptions;
using Cirrious.MvvmCross.Plugins.Location;
using SynoTix.Core.Services;
using SynoTix.Core.ViewModels;
using SynoTix.Plugins.Location.Droid;
using Xunit;

namespace SynoTix.Tests
{
    /// <summary>One test for each of the app's jobs, through the console start.</summary>
    public class JobTests
    {
        [Fact]
        public void StartRegistersServicesAndOpensChooseServiceWithNewDraft()
        {
            // Building the app is enough to reach the first screen. The tuple then checks a new
            // draft that has no location yet (Lat null, ServiceId 0) while the service search is
            // already running.
            var app = new TestApp();
            var screen = app.On<ChooseServiceViewModel>();
            Assert.IsType<FeedbackDataService>(Mvx.Resolve<IFeedbackDataService>());
            Assert.IsType<PersistentDataService>(Mvx.Resolve<IPersistentDataStoreService>());
            Assert.IsType<LocationService>(Mvx.Resolve<ILocationService>());
            Assert.IsType<SynoTixService>(Mvx.Resolve<ISynoTixService>());
            Assert.Equal((null, 0L, true), (screen.Lat, screen.ServiceId, screen.IsRefreshingServices));
            Assert.Equal(screen.LocalizedString["ResolvingServicesPart1"], screen.ResolveStatusMessage);
        }

        [Fact]
        public void FixListsServicesAfterNetworkFailureAndRefresh()
        {
            // Starting against the dead address makes the service lookup fail. That shows the
            // combined location-or-network error and leaves Services null rather than empty.
            var app = new TestApp(serviceUrl: TestApp.DeadServiceUrl);
            var screen = app.FindServices();
            Assert.Equal(screen.LocalizedString["ErrorNoServicesLocationOrNetworkError"], screen.ErrorMessage);
            Assert.Null(screen.Services);

            Environment.SetEnvironmentVariable("SYNOTIX_SERVICE_URL", TestApp.ServiceUrl);
            app.Type("RefreshServicesCommand");
            app.FindServices();
            Assert.Equal(new[] { "Gemeente Amsterdam", "Waterschap Amstel, Gooi en Vecht" }, screen.Services.Select(s => s.Name));
            Assert.Equal("52°22'12.7\"N 4°53'42.7\"E", screen.LocationDisplayText);
        }

        [Fact]
        public void ServiceWithTypesOpensTypesByOrderOtherOpensSendScreen()
        {
            var app = new TestApp();
            app.FindServices();
            // The Amsterdam service has types, so its command opens the type list in the order
            // shown, with Other last.
            app.Type("Services[0].GiveFeedbackCommand");
            Assert.Equal(new[] { "Street lighting", "Waste", "Other" }, app.On<ChooseTypeViewModel>().Types.Select(t => t.Name));
            // BackCommand returns to the service list, and the second service, which has no types,
            // goes straight to the send screen.
            app.Type("BackCommand", "Services[1].GiveFeedbackCommand");
            Assert.Equal("Waterschap Amstel, Gooi en Vecht", app.On<SendFeedbackViewModel>().ServiceName);
        }

        [Fact]
        public void TypeOpensSendScreenWithTypeAsCategory()
        {
            var app = new TestApp();
            app.FindServices();
            // Types[1] is Waste. The sent feedback carries it as its category, with service_id 1
            // for the Amsterdam service.
            app.Type("Services[0].GiveFeedbackCommand", "Types[1].ChooseTypeCommand");
            Assert.Equal("Gemeente Amsterdam", app.On<SendFeedbackViewModel>().ServiceName);
            // Assignments like Description=... set the property. SendCommand then posts in the
            // background, so WaitFor polls until the thank-you screen replaces the send screen
            // before the received feedback is read.
            app.Type("Description=Full bin", "SendCommand");
            TestApp.WaitFor(() => app.Screen is ThankYouViewModel);
            Assert.Equal(("Waste", 1L), (TestApp.LastFeedback.category, TestApp.LastFeedback.service_id));
        }

        [Fact]
        public void SendRefusesInvalidInputStaysOnFailureAndPosts()
        {
            var app = new TestApp();
            var screen = app.OpenSendScreen();
            // The address anna@ has no domain, so that is the error shown, and SendCommand stays
            // disabled until it is corrected.
            app.Type("Description=Dike leaks", "FirstName=Anna", "LastName=de Vries", "PhoneNumber=020 123 4567", "Email=anna@");
            Assert.Equal(screen.LocalizedString["InvalidEmailAddress"], screen.ErrorMessage);
            Assert.False(screen.SendCommand.CanExecute(null));

            app.Type("Email=anna@example.nl");
            // The address goes dead only after validation passes, so this send fails. IsSending
            // drops back, which is what WaitFor waits for, and the screen stays with the sending
            // error shown.
            Environment.SetEnvironmentVariable("SYNOTIX_SERVICE_URL", TestApp.DeadServiceUrl);
            app.Type("SendCommand");
            TestApp.WaitFor(() => !screen.IsSending);
            Assert.Equal(screen.LocalizedString["ErrorFeedbackSendingFailed"], screen.ErrorMessage);
            Assert.Same(screen, app.Screen);

            // The same screen is sent again against the live service. Every field typed before the
            // failure arrives, so a failed send loses nothing.
            Environment.SetEnvironmentVariable("SYNOTIX_SERVICE_URL", TestApp.ServiceUrl);
            app.Type("SendCommand");
            TestApp.WaitFor(() => app.Screen is ThankYouViewModel);
            var party = TestApp.LastFeedback.party;
            Assert.Equal(("Anna", "de Vries", "anna@example.nl", "020 123 4567"), (party.firstname, party.surname, party.email, party.phonenumber));
            Assert.Equal(("Dike leaks", 2L), (TestApp.LastFeedback.description, TestApp.LastFeedback.service_id));
        }

        [Fact]
        public void CameraPictureIsSentAsImageAttachment()
        {
            var app = new TestApp();
            var screen = app.OpenSendScreen();
            app.Type("TakePictureCommand");
            // No photo has been supplied to the console yet, so this first TakePictureCommand
            // leaves the image unset.
            Assert.Null(screen.Base64Image);

            var picture = Path.Combine(app.DataFolder, "picture.jpg");
            File.WriteAllBytes(picture, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
            // The photo input names the file before TakePictureCommand, so the command picks it
            // up. Four bytes encode to six Base64 characters plus two padding signs: /9j/2Q==.
            app.Type("photo " + picture, "TakePictureCommand", "Description=Broken bench", "SendCommand");
            Assert.Equal("/9j/2Q==", screen.Base64Image);
            TestApp.WaitFor(() => app.Screen is ThankYouViewModel);
            var attachment = Assert.Single(TestApp.LastFeedback.attachments);
            // The attachment goes out under a fixed name and type, not under the file's own name
            // picture.jpg.
            Assert.Equal(("Image.jpg", "image/jpg", "/9j/2Q=="), (attachment.name, attachment.content_type, attachment.content));
        }

        [Fact]
        public void ThankYouNamesServiceAndNewDraftKeepsNameAndEmail()
        {
            var app = new TestApp();
            app.OpenSendScreen();
            app.Type("Description=Dike leaks", "FirstName=Anna", "LastName=de Vries", "Email=anna@example.nl", "PhoneNumber=0201234567", "SendCommand");
            TestApp.WaitFor(() => app.Screen is ThankYouViewModel);
            Assert.Equal("Waterschap Amstel, Gooi en Vecht", app.On<ThankYouViewModel>().ServiceName);

            // BackToBeginningCommand leads to a new draft. The send screen opened for it keeps
            // first name, last name and email, but drops the phone number and description.
            app.Type("BackToBeginningCommand");
            var screen = app.OpenSendScreen();
            Assert.Equal(("Anna", "de Vries", "anna@example.nl"), (screen.FirstName, screen.LastName, screen.Email));
            Assert.Equal((null, null), (screen.PhoneNumber, screen.Description));
        }

        [Fact]
        public void LocationSwitchedOffIsStoredAndClearsServicesUntilSwitchedOn()
        {
            var app = new TestApp();
            var screen = app.FindServices();
            app.Type("SettingsCommand", "AllowLocationServices=false");
            // Switching location off is written at once to SynoTixData.xml. It clears the listed
            // services and the latitude and shows the error asking to allow location.
            Assert.Contains("<AllowLocationServices>false</AllowLocationServices>", File.ReadAllText(Path.Combine(app.DataFolder, "SynoTixData.xml")));
            Assert.Equal((null, null), (screen.Services, screen.Lat));
            Assert.Equal(screen.LocalizedString["ErrorAllowTheUseOfYourLocation"], screen.ErrorMessage);
            // A refresh while location stays off doesn't start a search.
            app.Type("BackCommand", "RefreshServicesCommand");
            Assert.False(screen.IsRefreshingServices);

            app.Type("SettingsCommand", "AllowLocationServices=true", "BackCommand", "RefreshServicesCommand");
            // The fix 52.09, 5.12 lies only inside the Utrecht service's area, so exactly one
            // service is listed.
            app.FindServices("fix 52.09 5.12");
            Assert.Equal("Gemeente Utrecht", Assert.Single(screen.Services).Name);
        }

        [Fact]
        public void PrivacyPolicyOpensInUiLanguage()
        {
            var app = new TestApp();
            var culture = CultureInfo.CurrentUICulture;
            try
            {
                // The UI culture is changed only around these commands and put back in finally, so
                // later tests keep their culture. The privacy page is opened twice, once from the
                // first screen and once from settings.
                CultureInfo.CurrentUICulture = new CultureInfo("nl-NL");
                app.Type("PrivacyPolicyCommand", "SettingsCommand", "PrivacyPolicyCommand");
            }
            finally
            {
                CultureInfo.CurrentUICulture = culture;
            }
            // The dots and question mark are escaped so they match literally. Both openings must
            // carry the nl path.
            Assert.Equal(2, Regex.Matches(app.Output, @"Browser opens http://demo\.service\.example/nl/privacypolicy\?isapp=true").Count);
        }

        [Fact]
        public void NewerVersionOnServiceIsAnnounced()
        {
            var app = new TestApp();
            // Nothing is typed, so the update notice comes from the app's own start. WaitFor polls
            // because the answer arrives in the background.
            TestApp.WaitFor(() => app.Output.Contains("Update available: https://download.example/synotix/console Faster location fixes."));
        }

        [Fact]
        public void LeavingStoresDraftNextStartResumesItOrLendsContactOnceSent()
        {
            var first = new TestApp();
            first.OpenSendScreen();
            // Typing quit leaves the app with the unsent draft saved. A second TestApp on the same
            // data folder reopens the send screen on that draft and its service.
            first.Type("Description=Dike leaks", "FirstName=Anna", "Email=anna@example.nl", "quit");

            var second = new TestApp(first.DataFolder);
            var resumed = second.On<SendFeedbackViewModel>();
            Assert.Equal(("Dike leaks", "Waterschap Amstel, Gooi en Vecht"), (resumed.Description, resumed.ServiceName));
            second.Type("BackCommand", "RefreshServicesCommand");
            second.FindServices("fix 52.09 5.12");
            // Choosing another service and type moves the open draft there. The description is
            // kept and the screen takes the new service's name.
            second.Type("Services[0].GiveFeedbackCommand", "Types[0].ChooseTypeCommand");
            var moved = second.On<SendFeedbackViewModel>();
            Assert.Equal(("Dike leaks", "Gemeente Utrecht"), (moved.Description, moved.ServiceName));
            second.Type("SendCommand");
            TestApp.WaitFor(() => second.Screen is ThankYouViewModel);
            second.Type("quit");

            // The draft was sent before quitting, so the third start opens a fresh draft that
            // borrows name and email but not the description.
            var screen = new TestApp(first.DataFolder).OpenSendScreen();
            Assert.Equal(("Anna", "anna@example.nl", null), (screen.FirstName, screen.Email, screen.Description));
        }

        [Fact]
        public void BackClosesScreenAndShowsOneBefore()
        {
            var app = new TestApp();
            var screen = app.Screen;
            app.Type("SettingsCommand");
            app.On<SettingsViewModel>();
            app.Type("BackCommand");
            // Back shows the very same view model instance again rather than a new one. Its screen
            // header is still printed a second time, hence the count of 2.
            Assert.Same(screen, app.Screen);
            Assert.Equal(2, Regex.Matches(app.Output, "== ChooseServiceViewModel").Count);
        }

        [Theory]
        [InlineData("nl_NL.UTF-8", "Uw locatie bepalen...")]
        [InlineData("en_US.UTF-8", "Finding your location...")]
        [InlineData("C", "Finding your location...")]
        public void TextsFollowUiLanguage(string locale, string resolving)
        {
            // Runs the console app as its own process so its locale comes from LC_ALL and LANG at
            // start, with C falling back to English. A fresh data folder and the dead address keep
            // it apart from other tests, and typing quit lets it exit so ReadToEnd returns.
            var start = new ProcessStartInfo("dotnet", typeof(SynoTix.Phone.Setup).Assembly.Location)
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            start.Environment["LC_ALL"] = start.Environment["LANG"] = locale;
            start.Environment["SYNOTIX_DATA"] = Directory.CreateTempSubdirectory("synotix").FullName;
            start.Environment["SYNOTIX_SERVICE_URL"] = TestApp.DeadServiceUrl;
            using var process = Process.Start(start);
            process.StandardInput.WriteLine("quit");
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            Assert.Contains("ResolveStatusMessage: " + resolving, output);

            // Back in process, the title ends with [DEMO], and a text with no entry comes back as
            // its own key.
            var strings = new TestApp().On<ChooseServiceViewModel>().LocalizedString;
            Assert.EndsWith("[DEMO]", strings["ApplicationTitle"]);
            Assert.Equal("NoSuchText", strings["NoSuchText"]);
        }

        [Fact]
        public void LocationPluginWatcherTurnsFixesIntoLocations()
        {
            var app = new TestApp();
            // App start has already started the plug-in watcher, so a second Start throws. After
            // Stop, reading CurrentLocation throws too.
            var watcher = Assert.IsType<FeedbackAndroidLocationWatcher>(Mvx.Resolve<IMvxLocationWatcher>());
            Assert.True(watcher.Started);
            Assert.Throws<MvxException>(() => watcher.Start(new MvxLocationOptions(), l => { }, e => { }));
            watcher.Stop();
            Assert.Throws<MvxException>(() => watcher.CurrentLocation);

            var seen = new List<MvxGeoLocation>();
            // Restarted with its own callback, the watcher has no location until the mocked fused
            // client delivers one. The null mock yields nothing, so exactly one location arrives.
            // Heading and accuracy stay null because the mock sets neither, and Time 1000000 is
            // milliseconds since the Unix epoch.
            watcher.Start(new MvxLocationOptions(), seen.Add, e => { });
            Assert.Null(watcher.CurrentLocation);
            var client = LocationServices.GetFusedLocationProviderClient(app.Setup.ApplicationContext);
            client.SetMockLocation(null);
            client.SetMockLocation(new Location { Latitude = 52.37, Longitude = 4.89, Altitude = 3, Speed = 1.5f, Time = 1000000 });
            var fix = Assert.Single(seen).Coordinates;
            Assert.Equal((52.37, 4.89, 3.0, 1.5, null, null), (fix.Latitude, fix.Longitude, fix.Altitude, fix.Speed, fix.Heading, fix.Accuracy));
            Assert.Equal(DateTimeOffset.FromUnixTimeMilliseconds(1000000), seen[0].Timestamp);
            Assert.Equal(52.37, watcher.CurrentLocation.Coordinates.Latitude);

            // After Stop, later fixes no longer reach the callback, so the list still holds one
            // location.
            watcher.Stop();
            client.SetMockLocation(new Location { Latitude = 1, Longitude = 1 });
            Assert.Single(seen);
        }
    }
}
