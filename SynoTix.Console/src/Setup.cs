/*
 * Runs the app in a console. Start must come first: it makes a fresh IoC container, registers the
 * console's services, loads the location plugin, subscribes to update messages and then
 * initializes and starts App. All app work, the start and every typed line, passes through
 * ConsoleMainThreadDispatcher, which runs it at once under one lock and writes any exception
 * instead of throwing it. Run reads each line by its shape: a location fix, a photo path, a
 * property assignment, or a command on the screen or on one item of a list on it.
 */
using System.Collections;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Android.Content;
using Android.Gms.Location;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;
using Cirrious.CrossCore.Droid.Platform;
using Cirrious.CrossCore.IoC;
using Cirrious.CrossCore.Platform;
using Cirrious.MvvmCross.Plugins.File;
using Cirrious.MvvmCross.Plugins.Json;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.Plugins.WebBrowser;
using Cirrious.MvvmCross.ViewModels;
using SynoTix.Core;
using SynoTix.Core.Services;
using SynoTix.Core.ViewModels;

namespace SynoTix.Phone
{
    /// <summary>
    /// The console runs main-thread work at once, on the calling thread, one piece at a time; an error is
    /// written and the program goes on.
    /// </summary>
    public class ConsoleMainThreadDispatcher : IMvxMainThreadDispatcher
    {
        private readonly object _lock = new object();
        private readonly TextWriter _output;

        public ConsoleMainThreadDispatcher(TextWriter output)
        {
            _output = output;
        }

        public bool RequestMainThreadAction(Action action)
        {
            // Monitor locks are reentrant, so an action that requests another on the same thread
            // runs it nested, while calls from other threads wait their turn.
            lock (_lock)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    // GetBaseException reaches the innermost exception, so a setter's error thrown
                    // through reflection prints its own message and not that of
                    // TargetInvocationException.
                    _output.WriteLine("Error: " + e.GetBaseException().Message);
                }
            }
            // This is true even when the action threw.
            return true;
        }
    }

    /// <summary>
    /// Sets the app going as the phone does, and then takes the user's typed lines.
    /// </summary>
    public class Setup : IMvxAndroidGlobals
    {
        /// <summary>
        /// Matches a line such as "Items[2].ChooseTypeCommand": group 1 is the list property, group
        /// 2 the index and group 3 the command property on that item.
        /// </summary>
        private static readonly Regex ItemCommand = new Regex(@"^(\w+)\[(\d+)\]\.(\w+)$");

        private readonly TextWriter _output;
        private readonly ConsoleMainThreadDispatcher _dispatcher;
        /// <summary>
        /// Held so that the update subscription lives as long as this Setup, since MvvmCross's
        /// messenger ends a subscription once its token is collected.
        /// </summary>
        private MvxSubscriptionToken _updateToken;

        public Setup(TextWriter output)
        {
            _output = output;
            _dispatcher = new ConsoleMainThreadDispatcher(output);
            Screens = new ConsoleScreens(output);
        }

        public ConsoleScreens Screens { get; }
        public ConsoleTakePictureService Camera { get; } = new ConsoleTakePictureService();
        public Context ApplicationContext { get; } = new Context();

        public void Start()
        {
            // This must come first, because every RegisterSingleton below goes into the Instance
            // it creates. A later Initialize would drop them all.
            MvxSimpleIoCContainer.Initialize();
            Mvx.RegisterSingleton<IMvxMainThreadDispatcher>(_dispatcher);
            Mvx.RegisterSingleton<IMvxViewDispatcher>(Screens);
            var messenger = new MvxMessengerHub();
            Mvx.RegisterSingleton<IMvxMessenger>(messenger);
            Mvx.RegisterSingleton<IMvxJsonConverter>(new MvxJsonConverter());
            // Data goes under SYNOTIX_DATA when that is set, and otherwise under a .synotix folder
            // in the user's home.
            Mvx.RegisterSingleton<IMvxFileStore>(new MvxFileStore(Environment.GetEnvironmentVariable("SYNOTIX_DATA") ??
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".synotix")));
            Mvx.RegisterSingleton<IMvxWebBrowserTask>(new MvxWebBrowserTask(_output));
            Mvx.RegisterSingleton<IMvxAndroidGlobals>(this);
            new SynoTix.Plugins.Location.Plugin().Load();
            Mvx.RegisterSingleton<IPlatformSettingsService>(new ConsolePlatformSettingsService());
            Mvx.RegisterSingleton<ITakePictureService>(Camera);
            _updateToken = messenger.SubscribeOnMainThread<UpdateAvailableMessage>(message =>
                _output.WriteLine("Update available: " + message.Link + " " + message.UpdateNotes));

            // Run through the dispatcher so that an exception in the app's start is written and
            // the input loop still begins.
            _dispatcher.RequestMainThreadAction(() =>
            {
                new App().Initialize();
                // Resolve throws "No registration" unless App.Initialize registered an
                // IMvxAppStart.
                Mvx.Resolve<IMvxAppStart>().Start();
            });
        }

        /// <summary>Runs one typed line on the main thread; false once the line was "quit".</summary>
        public bool Execute(string line)
        {
            var running = true;
            _dispatcher.RequestMainThreadAction(() => running = Run(line.Trim()));
            // The dispatcher runs the action before it returns, so running already holds Run's
            // result. If Run throws, running stays true and the program goes on.
            return running;
        }

        private bool Run(string line)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var screen = Screens.Current;
            // Only an "=" after at least one character makes an assignment, so "=x" falls through
            // to the command branch and fails there.
            var assignment = line.IndexOf('=');
            var itemCommand = ItemCommand.Match(line);
            if (words.Length == 0)
                return true;
            if (line == "quit")
            {
                // Leaving the app stores the draft of the screen showing.
                (screen as BaseViewModel)?.StoreFeedbackState();
                return false;
            }
            // Takes "fix 52.37 4.89", or "fix 52.37 4.89 12" with an accuracy. Numbers always use
            // a decimal point, whatever the machine's culture. Any other word count falls through
            // to the later branches.
            if (words[0] == "fix" && (words.Length == 3 || words.Length == 4))
            {
                var location = new Android.Locations.Location
                {
                    Latitude = double.Parse(words[1], CultureInfo.InvariantCulture),
                    Longitude = double.Parse(words[2], CultureInfo.InvariantCulture),
                    Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
                };
                // Accuracy is set only when it is given, so otherwise the fix reports no accuracy.
                if (words.Length == 4)
                    location.Accuracy = float.Parse(words[3], CultureInfo.InvariantCulture);
                // There is one client per context, so this fix reaches every callback registered
                // on the client of ApplicationContext.
                LocationServices.GetFusedLocationProviderClient(ApplicationContext).SetMockLocation(location);
            }
            else if (words[0] == "photo" && words.Length > 1)
            {
                // The line is trimmed and words[0] is "photo", so the path starts after those five
                // letters. Spaces inside it are kept: "photo /tmp/my pic.jpg" gives "/tmp/my
                // pic.jpg".
                Camera.PicturePath = line.Substring(5).Trim();
            }
            else if (assignment > 0)
            {
                var property = screen.GetType().GetProperty(line.Substring(0, assignment).Trim()) ?? throw Unreadable(line);
                // Convert.ChangeType can't convert to Nullable<T>, so a double? property is
                // converted as a double.
                var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                property.SetValue(screen, Convert.ChangeType(line.Substring(assignment + 1).Trim(), type, CultureInfo.InvariantCulture));
            }
            else
            {
                // "Items[1].ChooseTypeCommand" reads the Items list and takes its element 1 as the
                // owner of the command. ElementAt throws past the end of the list. Any other line
                // names a property of the screen itself.
                var target = itemCommand.Success
                    ? ((IEnumerable)Value(screen, itemCommand.Groups[1].Value, line)).Cast<object>().ElementAt(int.Parse(itemCommand.Groups[2].Value))
                    : screen;
                // A property that is missing, null or not an ICommand ends in "can't read".
                var command = Value(target, itemCommand.Success ? itemCommand.Groups[3].Value : line, line) as ICommand ?? throw Unreadable(line);
                if (command.CanExecute(null))
                    command.Execute(null);
                else
                    _output.WriteLine(line + " can't run now");
            }
            return true;
        }

        /// <summary>
        /// A null target (no screen yet, for example), a missing property and a null value all give
        /// the same ArgumentException.
        /// </summary>
        private static object Value(object target, string name, string line) =>
            target?.GetType().GetProperty(name)?.GetValue(target) ?? throw Unreadable(line);

        private static Exception Unreadable(string line) => new ArgumentException("can't read '" + line + "'");
    }
}
