using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Cirrious.MvvmCross.ViewModels;
using Newtonsoft.Json;
using SynoTix.Core.Services;
using SynoTix.Core.ViewModels;
using SynoTix.Phone;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SynoTix.Tests
{
    /// <summary>
    /// The app as the console starts it, against the web service stand-in running in this process on a free
    /// loopback port, with a data folder of its own unless one is given.
    /// </summary>
    public sealed class TestApp
    {
        public static readonly string ServiceUrl;
        public const string DeadServiceUrl = "http://127.0.0.1:9";
        private static readonly StringWriter ServerText = new StringWriter();
        private static readonly TextWriter ServerOutput = TextWriter.Synchronized(ServerText);

        private readonly StringWriter _text = new StringWriter();
        private readonly TextWriter _output;

        static TestApp()
        {
            // Port 0 lets the OS choose a free port, and the actual address is read back from
            // server.Urls once the server has started.
            var server = SynoTixServer.Server.Build(new[] { "--urls", "http://127.0.0.1:0" }, ServerOutput);
            server.StartAsync().GetAwaiter().GetResult();
            ServiceUrl = server.Urls.First();
        }

        public TestApp(string dataFolder = null, string serviceUrl = null)
        {
            // A new temp folder is made unless a folder is passed in, so each instance starts with
            // empty data by default.
            DataFolder = dataFolder ?? Directory.CreateTempSubdirectory("synotix").FullName;
            // Both variables are set before Setup is created and started. They stay set for the
            // whole process until the next TestApp overwrites them.
            Environment.SetEnvironmentVariable("SYNOTIX_DATA", DataFolder);
            Environment.SetEnvironmentVariable("SYNOTIX_SERVICE_URL", serviceUrl ?? ServiceUrl);
            _output = TextWriter.Synchronized(_text);
            Setup = new Setup(_output);
            Setup.Start();
        }

        public Setup Setup { get; }
        public string DataFolder { get; }
        public IMvxViewModel Screen => Setup.Screens.Current;

        public string Output
        {
            // This locks the synchronized wrapper, which its own writes also lock, so a read never
            // overlaps a write.
            get { lock (_output) return _text.ToString(); }
        }

        public static string ServerReceived
        {
            get { lock (ServerOutput) return ServerText.ToString(); }
        }

        /// <summary>The last feedback that the web service accepted.</summary>
        public static ApiFeedback LastFeedback =>
            JsonConvert.DeserializeObject<ApiFeedback>(ServerReceived.Trim().Split('\n').Last().Substring("Feedback received: ".Length));

        /// <summary>
        /// Assert.IsType needs the exact type, so a subclass of T fails the test.
        /// </summary>
        public T On<T>() where T : class => Assert.IsType<T>(Screen);

        public void Type(params string[] lines)
        {
            // Setup.Execute must accept every line, except that "quit" may return false.
            foreach (var line in lines)
                Assert.True(Setup.Execute(line) || line == "quit");
        }

        public ChooseServiceViewModel FindServices(string fix = "fix 52.3702 4.8952 12")
        {
            var screen = On<ChooseServiceViewModel>();
            Type(fix);
            // This polls until the service search started by the fix command has finished, or
            // fails after the default 10 seconds.
            WaitFor(() => !screen.IsRefreshingServices);
            return screen;
        }

        /// <summary>The send screen of the water board, a service without feedback types.</summary>
        public SendFeedbackViewModel OpenSendScreen()
        {
            FindServices();
            Type("Services[1].GiveFeedbackCommand");
            return On<SendFeedbackViewModel>();
        }

        public static void WaitFor(Func<bool> condition, int seconds = 10)
        {
            var watch = Stopwatch.StartNew();
            // The condition is checked before the timeout, so one that is already true returns at
            // once. Otherwise it is retried every 20 ms until the given seconds run out.
            while (!condition())
            {
                Assert.True(watch.Elapsed.TotalSeconds < seconds, "timed out");
                Thread.Sleep(20);
            }
        }
    }
}
