using System;
using Microsoft.Deployment.WindowsInstaller;
using CylaRix.CustomActions;
using CylaRix.Proxies;

namespace CylaRix.Example
{
    /// <summary>
    /// proxy VID: runs the proxy library's jobs.
    /// installer [NAME=VALUE ...] [ACTION ...]: does msiexec's part for the custom actions.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Name of the property InitEventParams fills; its value is carried into each later
        /// session.
        /// </summary>
        private static readonly string _eventProperty = "CB_CUSTOMACTION_EVENT_INFO";

        public static int Main(string[] args)
        {
            // Proxy mode needs exactly one argument after the mode word, while installer mode
            // accepts any number.
            if (args.Length == 2 && args[0] == "proxy")
            {
                RunProxy(args[1]);
                return 0;
            }

            if (args.Length >= 1 && args[0] == "installer")
            {
                RunInstaller(args);
                return 0;
            }

            Console.Error.WriteLine("usage: example.exe proxy VID | installer [NAME=VALUE ...] [ACTION ...]");
            return 1;
        }

        private static void RunProxy(string vid)
        {
            using (Proxy proxy = new Proxy())
            {
                Console.WriteLine("Id: " + proxy.Id);
                proxy.Start(vid);
                Console.WriteLine("Event: " + proxy.Event);
                proxy.Stop();
                Console.WriteLine("Event: " + proxy.Event);
                // A second Stop on a stopped proxy exercises the error path; its message is
                // printed so the run still returns 0.
                try
                {
                    proxy.Stop();
                }
                catch (Exception e)
                {
                    Console.WriteLine("Stop again: " + e.Message);
                }
            }
        }

        private static void RunInstaller(string[] args)
        {
            string eventInfo;
            using (Session session = Installer.OpenPackage("CylaRix.msi", false))
            {
                foreach (string arg in args)
                {
                    int equals = arg.IndexOf('=');
                    // Only the first '=' splits, so "A=B=C" sets A to "B=C"; an argument starting
                    // with '=' gives 0 and is ignored here.
                    if (equals > 0)
                    {
                        session[arg.Substring(0, equals)] = arg.Substring(equals + 1);
                    }
                }

                Console.WriteLine("InitEventParams: " + CustomAction.InitEventParams(session));
                eventInfo = session[_eventProperty];
            }

            // Starts at 1 to skip "installer"; "=x" gives IndexOf 0, so it is neither a property
            // nor an action.
            for (int i = 1; i < args.Length; i++)
            {
                if (args[i].IndexOf('=') < 0)
                {
                    using (Session session = Installer.OpenPackage("CylaRix.msi", false))
                    {
                        session["CustomActionData"] = eventInfo;
                        // Looks up a public static method by name, passing a null target and the
                        // session; an unknown name makes GetMethod return null, and Invoke then
                        // throws.
                        object result = typeof(CustomAction).GetMethod(args[i]).Invoke(null, new object[] { session });
                        Console.WriteLine(args[i] + ": " + result);
                    }
                }
            }
        }
    }
}
