/*
 * Reads standard Windows Installer properties from a Session and maps them to the values used in
 * analytics events. Each method only reads properties, so the methods can be called in any order.
 */
using Microsoft.Deployment.WindowsInstaller;

namespace CylaRix.CustomActions
{
    static class SessionExtension
    {
        public static OsType GetOsType(this Session session)
        {
            // Any value other than "1", "2" or "3", including an empty one, leaves the result
            // Unknown.
            OsType type = OsType.Unknown;
            string productType = session["MsiNTProductType"];
            switch (productType)
            {
                case "1":
                    type = OsType.Workstation;
                    break;
                case "2":
                    type = OsType.DomainController;
                    break;
                case "3":
                    type = OsType.Server;
                    break;
            }
            return type;
        }

        public static string GetOsVersion(this Session session)
        {
            // VersionNT64 is set only on 64-bit Windows; on 32-bit Windows, VersionNT holds the OS
            // version instead.
            string version = session["VersionNT64"];
            if (string.IsNullOrEmpty(version))
            {
                version = session["VersionNT"];
            }
            return version;
        }

        public static PlatformType GetPlatformType(this Session session)
        {
            PlatformType type = PlatformType.Unknown;
            // VersionNT64 is checked first, so a 64-bit OS is reported as x64; if neither property
            // is set, the result is Unknown.
            if (!string.IsNullOrEmpty(session["VersionNT64"]))
            {
                type = PlatformType.x64;
            }
            else if (!string.IsNullOrEmpty(session["VersionNT"]))
            {
                type = PlatformType.x86;
            }
            return type;
        }

        public static string GetProductVersion(this Session session)
        {
            return session["ProductVersion"];
        }

        public static SessionType GetSessionType(this Session session)
        {
            SessionType session_type;
            bool is_upgrade = !string.IsNullOrEmpty(session["UPGRADINGPRODUCTCODE"]);

            // REMOVE="ALL" is checked first, so removing an installed product is never counted as
            // Modify; a non-empty UPGRADINGPRODUCTCODE marks a removal driven by an upgrade.
            if(session["REMOVE"] == "ALL")
            {
                session_type = is_upgrade ? SessionType.UpgradeUninstall : SessionType.Uninstall;
            }
            else if(!string.IsNullOrEmpty(session["Installed"]))
            {
                // Installed means maintenance of an existing product: a non-empty REINSTALL gives
                // Repair, otherwise Modify.
                session_type = string.IsNullOrEmpty(session["REINSTALL"]) ? SessionType.Modify : SessionType.Repair;
            }
            else
            {
                // A first install with a non-empty OLDPRODUCTS replaces related older products, so
                // it counts as UpgradeInstall.
                session_type = string.IsNullOrEmpty(session["OLDPRODUCTS"]) ? SessionType.Install : SessionType.UpgradeInstall;
            }
            return session_type;
        }
    }
}
