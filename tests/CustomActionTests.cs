/*
 * xUnit tests that take the custom actions through the same two stages as the example program:
 * InitEventParams on a session seeded with properties, then a deferred action whose
 * CustomActionData is that result. Helpers open the package, set the analytics URI in an
 * environment variable and find a free loopback port. The tests check how installer properties map
 * to the five stored values. They also check that each send action makes one HTTP request carrying
 * one event with the expected query fields, and that sending with no listener still reports
 * success.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using CylaRix.CustomActions;
using CylaRix.Proxies;
using Microsoft.Deployment.WindowsInstaller;
using Xunit;

namespace CylaRix.Tests
{
    public class CustomActionTests
    {
        /// <summary>
        /// Splits on every '=' and keeps only pair[1], so "A=B=C" stores "B", and a property
        /// without '=' throws IndexOutOfRangeException.
        /// </summary>
        private static string InitEventParams(params string[] properties)
        {
            using (Session session = Installer.OpenPackage("CylaRix.msi", false))
            {
                foreach (string property in properties)
                {
                    string[] pair = property.Split('=');
                    session[pair[0]] = pair[1];
                }

                Assert.Equal(ActionResult.Success, CustomAction.InitEventParams(session));
                return session["CB_CUSTOMACTION_EVENT_INFO"];
            }
        }

        private static ActionResult RunDeferred(string action, string eventInfo, string analyticsUri)
        {
            // The variable is process-wide; the assembly attribute in ProxyTests turns off
            // parallel runs, so two tests never overwrite each other's value.
            Environment.SetEnvironmentVariable("CYLARIX_ANALYTICS_URI", analyticsUri);
            using (Session session = Installer.OpenPackage("CylaRix.msi", false))
            {
                session["CustomActionData"] = eventInfo;
                return (ActionResult)typeof(CustomAction).GetMethod(action).Invoke(null, new object[] { session });
            }
        }

        private static string FreeUri()
        {
            // Port 0 lets the OS pick a free port, which is released at once; the trailing slash
            // is required by HttpListener prefixes.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return $"http://127.0.0.1:{port}/";
        }

        [Fact]
        public void InitEventParamsStoresAllFiveValues()
        {
            // With these inputs the values are Workstation, 603, x64, Install and 2.1.0.
            CustomActionData data = new CustomActionData(
                InitEventParams("ProductVersion=2.1.0", "VersionNT64=603", "MsiNTProductType=1"));

            Assert.Equal("Workstation", data["OsType"]);
            Assert.Equal("603", data["OsVersion"]);
            Assert.Equal("x64", data["Platform"]);
            Assert.Equal("Install", data["SessionType"]);
            Assert.Equal("2.1.0", data["Version"]);
        }

        /// <summary>
        /// Product types 1/2/3 give Workstation/DomainController/Server and 4 gives Unknown.
        /// VersionNT64 wins over VersionNT for both Platform and OsVersion, and with neither set
        /// Platform is Unknown.
        /// </summary>
        [Theory]
        [InlineData("SessionType", "Uninstall", "REMOVE=ALL", "Installed=1")]
        [InlineData("SessionType", "UpgradeUninstall", "REMOVE=ALL", "UPGRADINGPRODUCTCODE={1}")]
        [InlineData("SessionType", "Modify", "Installed=1")]
        [InlineData("SessionType", "Repair", "Installed=1", "REINSTALL=ALL")]
        [InlineData("SessionType", "UpgradeInstall", "OLDPRODUCTS={1}")]
        [InlineData("OsType", "DomainController", "MsiNTProductType=2")]
        [InlineData("OsType", "Server", "MsiNTProductType=3")]
        [InlineData("OsType", "Unknown", "MsiNTProductType=4")]
        [InlineData("Platform", "x64", "VersionNT64=603", "VersionNT=603")]
        [InlineData("OsVersion", "1000", "VersionNT64=1000", "VersionNT=603")]
        [InlineData("Platform", "x86", "VersionNT=601")]
        [InlineData("OsVersion", "601", "VersionNT=601")]
        [InlineData("Platform", "Unknown")]
        public void InitEventParamsFollowsTheInstallerProperties(string name, string expected, params string[] properties)
        {
            Assert.Equal(expected, new CustomActionData(InitEventParams(properties))[name]);
        }

        [Theory]
        [InlineData("SendStartEvent", "InstallerRepairStart")]
        [InlineData("SendFinishEvent", "InstallerRepairFinish")]
        [InlineData("SendRollbackEvent", "InstallerRepairRollback")]
        public async Task SendActionDeliversOneEvent(string action, string key)
        {
            // Installed=1 with REINSTALL=ALL gives the Repair session type, which matches the
            // Repair event keys.
            string eventInfo = InitEventParams("ProductVersion=2.1.0", "VersionNT=601", "MsiNTProductType=3",
                "Installed=1", "REINSTALL=ALL");
            string uri = FreeUri();
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add(uri);
                listener.Start();
                Task<HttpListenerContext> request = listener.GetContextAsync();
                Task<ActionResult> result = Task.Run(() => RunDeferred(action, eventInfo, uri));
                // The 30-second cap turns a missing request into a failure instead of a hang.
                Assert.Same(request, await Task.WhenAny(request, Task.Delay(TimeSpan.FromSeconds(30))));
                HttpListenerContext context = await request;
                // Closing the response lets the action's request complete, so awaiting result can
                // finish.
                context.Response.Close();

                Assert.Equal(ActionResult.Success, await result);
                Assert.Equal("/i", context.Request.Url.AbsolutePath);
                Assert.Equal("YOUR_ANALYTICS_APP_KEY", context.Request.QueryString["app_key"]);
                // device_id must match Proxy.Id, which ProxyTests shows is the same across
                // instances.
                using (Proxy proxy = new Proxy())
                {
                    Assert.Equal(proxy.Id, context.Request.QueryString["device_id"]);
                }

                var events = new JavaScriptSerializer().Deserialize<List<Dictionary<string, object>>>(
                    context.Request.QueryString["events"]);
                Assert.Single(events);
                Assert.Equal(key, events[0]["key"]);
                // JavaScriptSerializer yields an int for a small JSON integer, so it compares
                // equal to the literal 1.
                Assert.Equal(1, events[0]["count"]);
                // Segmentation is compared by content and carries no SessionType entry.
                Assert.Equal(new Dictionary<string, object>
                {
                    { "Version", "2.1.0" },
                    { "Platform", "x86" },
                    { "OsType", "Server" },
                    { "OsVersion", "601" }
                }, events[0]["segmentation"]);
            }
        }

        [Fact]
        public void SendActionSucceedsWithNothingListening()
        {
            // No properties are set and nothing listens on the port, yet the action still has to
            // return Success.
            Assert.Equal(ActionResult.Success, RunDeferred("SendStartEvent", InitEventParams(), FreeUri()));
        }
    }
}
