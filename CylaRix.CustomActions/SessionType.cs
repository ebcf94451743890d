/*
 * Kind of installer run; its name forms the middle of the event key.
 */
namespace CylaRix.CustomActions
{
    enum SessionType
    {
        Install,
        Uninstall,
        Modify,
        Repair,
        UpgradeInstall,
        UpgradeUninstall,
    }
}
