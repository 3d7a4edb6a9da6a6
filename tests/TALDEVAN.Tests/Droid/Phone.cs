using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Android.Runtime;
using Xunit;

namespace TALDEVAN.Tests.Droid
{
    [CollectionDefinition("Phone", DisableParallelization = true)]
    public class PhoneCollection : ICollectionFixture<Phone>
    {
    }

    /// <summary>
    /// The capture app on the device runner, a Zebra TC57 (its files in the tests' device folder), started once (the
    /// runner's main loop runs once a process) and driven through its console; quits at the end.
    /// </summary>
    public sealed class Phone : IDisposable
    {
        readonly BlockingCollection<string> _lines = new BlockingCollection<string>();
        readonly TextWriter _console = Console.Out;
        readonly StringWriter _text = new StringWriter();
        readonly TextWriter _output;
        readonly Thread _device;

        /// <summary>The app's assembly is loaded with the tests, so Forms finds its [assembly: Dependency]
        /// providers whichever test sets Forms up first.</summary>
        [ModuleInitializer]
        internal static void LoadApp() => _ = typeof(TALDEVAN.Droid.MainActivity).Assembly;

        public Phone()
        {
            Console.SetOut(_output = TextWriter.Synchronized(_text));
            var app = typeof(TALDEVAN.Droid.MainActivity).Assembly.Location;
            _device = new Thread(() => AndroidDevice.Program.Run(new[] { app, "--zebra" }, new Reader(_lines))) { IsBackground = true };
            _device.Start();
            Until(() => DeviceHost.ScreenText.StartsWith("== "));
            FirstScreen = DeviceHost.ScreenText;
            FirstPage = Xamarin.Forms.Application.Current.MainPage;
        }

        public string FirstScreen { get; }

        public Xamarin.Forms.Page FirstPage { get; }

        public string Output
        {
            get
            {
                lock (_output)
                    return _text.ToString();
            }
        }

        /// <summary>A line typed on the console.</summary>
        public void Type(string line) => _lines.Add(line);

        /// <summary>The number the screen gives the first element whose line holds text.</summary>
        public int Number(string text)
        {
            Until(() => DeviceHost.ScreenText.Contains(text));
            var line = DeviceHost.ScreenText.Split('\n').First(l => l.Contains(text)).Trim();
            return int.Parse(line.Substring(1, line.IndexOf(']') - 1));
        }

        /// <summary>Runs on the device's main thread.</summary>
        public void OnMain(Action action) => DeviceHost.Post(action);

        public static void Until(Func<bool> done)
        {
            for (var i = 0; i < 300 && !done(); i++)
                Thread.Sleep(100);
            Assert.True(done());
        }

        public void Dispose()
        {
            Type("quit");
            _lines.CompleteAdding();
            _device.Join(TimeSpan.FromSeconds(20));
            Console.SetOut(_console);
        }

        sealed class Reader : TextReader
        {
            readonly BlockingCollection<string> _lines;

            public Reader(BlockingCollection<string> lines) => _lines = lines;

            public override string ReadLine() => _lines.TryTake(out var line, Timeout.Infinite) ? line : null;
        }
    }
}
