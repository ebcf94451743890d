/*
 * Sends one installer analytics event as an HTTP GET and returns the server's reply as a string.
 * SendEvent puts the app key, the device id and an events value into the query string. The events
 * value comes from ComposeEventData through EncodeEvent, which wraps the single event in a
 * one-element list, serializes it to JSON and URL-encodes it. Each call creates and disposes its
 * own WebClient, so an instance keeps only its constructor values and fixed settings.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Web;
using System.Web.Script.Serialization;

namespace CylaRix.CustomActions
{
    internal class Analytics
    {
        public Analytics(string appKey, string deviceId)
        {
            _appKey = appKey;
            _deviceId = deviceId;
        }

        public string SendEvent(EventType type, EventInfo info)
        {
            using (WebClient client = new WebClient())
            {
                client.BaseAddress = _baseUri;
                client.QueryString = ComposeEventQuery(type, info);

                client.Headers.Add(HttpRequestHeader.UserAgent, 
                    string.Format("Cylarix Setup/{0} ({1})", 
                        System.Reflection.Assembly.GetExecutingAssembly().GetName().Version,
                        Environment.OSVersion.VersionString));

                // The leading slash makes "/i" root-relative, so it replaces any path in
                // BaseAddress and keeps only the scheme, host and port.
                Uri uri = new Uri(_eventPath, UriKind.Relative);
                // Network and HTTP errors are not caught here; they propagate to the caller.
                return client.DownloadString(uri);
            }
        }

        private NameValueCollection ComposeEventQuery(EventType type, EventInfo info)
        {
            return new NameValueCollection
            {
                { "app_key", _appKey },
                { "device_id", _deviceId },
                { "events", EncodeEvent(type, info) }
            };
        }

        private string EncodeEvent(EventType type, EventInfo info)
        {
            JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();
            List<EventData> data = new List<EventData> { ComposeEventData(type, info) };
            return HttpUtility.UrlEncode(javaScriptSerializer.Serialize(data));
        }

        private EventData ComposeEventData(EventType type, EventInfo info)
        {
            return new EventData
            {
                key = _eventPrefix + info.SessionType + type.ToString(),
                count = 1,
                segmentation = new Dictionary<string, string>
                {
                    { "Version", info.Version },
                    { "Platform", info.Platform },
                    { "OsType", info.OsType },
                    { "OsVersion", info.OsVersion }
                }
            };
        }

        private readonly string _appKey;
        private readonly string _deviceId;
        /// <summary>
        /// If CYLARIX_ANALYTICS_URI is set, it replaces the default address; it is read once, when
        /// the instance is created.
        /// </summary>
        private readonly string _baseUri = Environment.GetEnvironmentVariable("CYLARIX_ANALYTICS_URI") ?? "https://analytics.example/";
        private readonly string _eventPath = "/i";
        private readonly string _eventPrefix = "Installer";
    }
}
