/*
 * Windows Installer custom actions that report installation analytics. InitEventParams reads OS
 * type, OS version, platform, session type and product version from the session and stores them as
 * serialized CustomActionData in a session property. The Send actions rebuild an EventInfo from
 * session.CustomActionData, so the installer must pass that property's value to them. Each Send
 * action posts one Start, Finish or Rollback event, taking the device id from a Proxy.
 */
using System;
using System.Web;
using Microsoft.Deployment.WindowsInstaller;
using CylaRix.Proxies;

namespace CylaRix.CustomActions
{
    public class CustomAction
    {
        private static readonly string _analyticsKey = "YOUR_ANALYTICS_APP_KEY";
        
        private static readonly string _eventProperty = "CB_CUSTOMACTION_EVENT_INFO";


        [CustomAction]
        public static ActionResult InitEventParams(Session session)
        {
            EventInfo info = new EventInfo
            {
                OsType = session.GetOsType().ToString(),
                OsVersion = session.GetOsVersion(),
                Platform = session.GetPlatformType().ToString(),
                SessionType = session.GetSessionType().ToString(),
                Version = session.GetProductVersion()
            };
            // The ToString form is what session.CustomActionData later parses back, by key, for
            // the EventInfo constructor.
            session[_eventProperty] = info.ToCustomActionData().ToString();


            return ActionResult.Success;
        }

        [CustomAction]
        public static ActionResult SendStartEvent(Session session)
        {
            try
            {
                // The Proxy supplies only the device id and is disposed after the request
                // completes or throws.
                using(Proxy proxy = new Proxy())
                {
                    Analytics analytics = new Analytics(_analyticsKey, proxy.Id);
                    analytics.SendEvent(EventType.Start, new EventInfo(session.CustomActionData));
                }
            }
            catch
            {
                // Do not break installation routine because of analytics.
            }

            // Success is returned whether or not the send succeeded.
            return ActionResult.Success;
        }

        [CustomAction]
        public static ActionResult SendFinishEvent(Session session)
        {
            try
            {
                using (Proxy proxy = new Proxy())
                {
                    Analytics analytics = new Analytics(_analyticsKey, proxy.Id);
                    analytics.SendEvent(EventType.Finish, new EventInfo(session.CustomActionData));
                }
            }
            catch
            {
                // Do not break installation routine because of analytics.
            }

            return ActionResult.Success;
        }

        [CustomAction]
        public static ActionResult SendRollbackEvent(Session session)
        {
            try
            {
                using (Proxy proxy = new Proxy())
                {
                    Analytics analytics = new Analytics(_analyticsKey, proxy.Id);
                    analytics.SendEvent(EventType.Rollback, new EventInfo(session.CustomActionData));
                }
            }
            catch
            {
                // Do not break installation routine because of analytics.
            }

            return ActionResult.Success;
        }
    }
}
