using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using CefSharp.WinForms;
using ChromiumConcept;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ChromiumConcept.Tests
{
    /// <summary>
    /// The registry, the data folder and the program's statics are shared, so every test runs in
    /// this one collection, with HOME and MONO_REGISTRY_PATH pointing at a fresh folder (tests/run.sh).
    /// </summary>
    [CollectionDefinition("Program")]
    public class ProgramCollection : ICollectionFixture<TimeServer>
    {
    }

    /// <summary>
    /// The time server the test configuration names: answers every request with a Date header.
    /// </summary>
    public class TimeServer : IDisposable
    {
        private HttpListener _listener;

        public TimeServer()
        {
            Start();
        }

        public void Start()
        {
            _listener = new HttpListener();
            _listener.Prefixes.Add("http://127.0.0.1:8124/");
            _listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        _listener.GetContext().Response.Close();
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }

    /// <summary>
    /// Marks clients connected in the registry as the spacedesk stand-in (stubs/spacedesk.csx)
    /// does, in this process, whose registry caches what it has read; no client is in a wall.
    /// </summary>
    public static class Driver
    {
        public const string Settings = @"SOFTWARE\datronicsoft\spacedesk";

        public static void Connect(int clients)
        {
            using (var settings = Registry.LocalMachine.CreateSubKey(Settings))
            using (var connectors = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\datronicsoft\spcdsk\ConnectorsAdapter0"))
            {
                settings.SetValue("VideoWallEnabled", 1);
                // The wall keys are volatile: a new start of the program finds none.
                foreach (var wall in settings.GetSubKeyNames().Where(name => name.StartsWith("wall")))
                {
                    settings.DeleteSubKeyTree(wall);
                }
                for (int k = 1; k <= 4; k++)
                {
                    using (var client = settings.CreateSubKey("client" + k))
                    using (var volatileKey = client.CreateSubKey("Volatile"))
                    {
                        client.SetValue("ClientDescription", "spacedesk client 127.0.0." + k);
                        client.DeleteValue("WallIndex", false);
                        volatileKey.SetValue("VideoPresentTargetID", k);
                        volatileKey.SetValue("ClientConnected", k <= clients ? 1 : 0);
                        connectors.SetValue("Connector" + (16 - k) + "_ClientDeviceID", "client" + k);
                    }
                }
            }
        }

        public static object Value(string monitor, string name)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(Settings + @"\" + monitor))
            {
                return key?.GetValue(name);
            }
        }

        public static void SetValue(string monitor, string name, object value)
        {
            using (var key = Registry.LocalMachine.CreateSubKey(Settings + @"\" + monitor))
            {
                if (value == null)
                {
                    key.DeleteValue(name, false);
                }
                else
                {
                    key.SetValue(name, value);
                }
            }
        }
    }

    /// <summary>
    /// The program's main window with the page stand-in: calls are made as the page makes them,
    /// and what the program sends to the page is read back from standard output.
    /// </summary>
    [Collection("Program")]
    public abstract class ProgramTest : IDisposable
    {
        private readonly TextWriter _console = Console.Out;
        private readonly StringWriter _output = new StringWriter();

        protected ProgramTest()
        {
            Driver.Connect(4);
            Console.SetOut(_output);
            Window = new Index();
            Window.Show();
            Browser = Window.Controls.OfType<ChromiumWebBrowser>().Single();
        }

        protected Index Window { get; }

        protected ChromiumWebBrowser Browser { get; }

        /// <summary>
        /// What the program printed for the page so far.
        /// </summary>
        protected string Output => _output.ToString();

        protected static string DataFolder => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Bravavan Technologies", "Spacewall");

        protected string Call(string line)
        {
            return Browser.Call(line);
        }

        public void Dispose()
        {
            Console.SetOut(_console);
            Window.Dispose();
            foreach (var form in Application.OpenForms.Cast<Form>().ToList())
            {
                form.Dispose();
            }
            Directory.CreateDirectory(DataFolder);
            foreach (var file in Directory.GetFiles(DataFolder))
            {
                File.Delete(file);
            }
        }
    }
}
