// Stand-in for the CefSharp browser engine (Chromium embedded in Windows Forms), which these
// machines lack. It hosts no page: it stands in for the page by reading calls typed on standard
// input and calling the bound objects, and it prints what the page would receive.
namespace CefSharp
{
    using System;
    using CefSharp.WinForms;

    public class FrameLoadEndEventArgs : EventArgs
    {
    }

    public static class WebBrowserExtensions
    {
        public static void ExecuteScriptAsync(this ChromiumWebBrowser browser, string script)
        {
            Console.WriteLine("script: " + script);
        }

        public static void ShowDevTools(this ChromiumWebBrowser browser)
        {
            Console.WriteLine("devtools");
        }
    }
}

namespace CefSharp.WinForms
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Windows.Forms;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public class ChromiumWebBrowser : Control
    {
        private readonly Dictionary<string, object> _boundObjects = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public ChromiumWebBrowser(string address)
        {
            Address = address;
        }

        public string Address { get; }

        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;

        public void RegisterJsObject(string name, object objectToBind)
        {
            _boundObjects[name] = objectToBind;
        }

        /// <summary>
        /// The page has "loaded" once the handle exists; calls are then read from standard input
        /// on a background thread, as the real browser calls bound objects off the UI thread.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            FrameLoadEnd?.Invoke(this, new FrameLoadEndEventArgs());
            new Thread(ReadCalls) { IsBackground = true }.Start();
        }

        private void ReadCalls()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string output = string.IsNullOrWhiteSpace(line) ? null : Call(line.Trim());
                if (output != null)
                {
                    Console.WriteLine(output);
                }
            }
        }

        /// <summary>
        /// Runs one page call, "Name" or "Name arguments", on the first bound object that has a
        /// public method or property of that name; the arguments are a JSON array, or else the
        /// rest of the line is the one string argument. Gives null for a call without a result.
        /// </summary>
        public string Call(string line)
        {
            int space = line.IndexOf(' ');
            string name = space < 0 ? line : line.Substring(0, space);
            string rest = space < 0 ? null : line.Substring(space + 1).Trim();
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;
            foreach (var bound in _boundObjects.Values)
            {
                try
                {
                    var property = bound.GetType().GetProperty(name, flags);
                    if (property != null)
                    {
                        return "=> " + property.GetValue(bound);
                    }
                    var method = bound.GetType().GetMethod(name, flags);
                    if (method != null)
                    {
                        var parameters = method.GetParameters();
                        var given = Arguments(rest);
                        var arguments = parameters.Select((p, i) => i < given.Count ? given[i].ToObject(p.ParameterType)
                            : p.HasDefaultValue ? p.DefaultValue : throw new ArgumentException("Missing argument " + p.Name)).ToArray();
                        object result = method.Invoke(bound, arguments);
                        return method.ReturnType == typeof(void) ? null : "=> " + result;
                    }
                }
                catch (Exception ex)
                {
                    return "error: " + ex.GetBaseException().Message;
                }
            }
            return "error: no bound method or property " + name;
        }

        private static List<JToken> Arguments(string rest)
        {
            if (string.IsNullOrEmpty(rest))
            {
                return new List<JToken>();
            }
            if (rest.StartsWith("["))
            {
                try
                {
                    return JArray.Parse(rest).ToList();
                }
                catch (JsonReaderException)
                {
                }
            }
            return new List<JToken> { new JValue(rest) };
        }
    }
}
