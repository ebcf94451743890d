/*
 * Holds the five strings that describe an event and converts them to and from CustomActionData.
 * Both directions use the same key names, so a round trip through the session property restores
 * every field.
 */
using System;
using Microsoft.Deployment.WindowsInstaller;

namespace CylaRix.CustomActions
{
    class EventInfo
    {
        public string OsType { get; set; }
        public string OsVersion { get; set; }
        public string Platform { get; set; }
        public string SessionType { get; set; }
        public string Version { get; set; }

        public EventInfo() {}
        public EventInfo(CustomActionData data)
        {
            OsType = data["OsType"];
            OsVersion = data["OsVersion"];
            Platform = data["Platform"];
            SessionType = data["SessionType"];
            Version = data["Version"];
        }

        /// <summary>
        /// Called by InitEventParams; the result's ToString output is stored in a session property.
        /// </summary>
        public CustomActionData ToCustomActionData()
        {
            CustomActionData data = new CustomActionData();
            data.Add("OsType", OsType);
            data.Add("OsVersion", OsVersion);
            data.Add("Platform", Platform);
            data.Add("SessionType", SessionType);
            data.Add("Version", Version);
            return data;
        }
    }
}
