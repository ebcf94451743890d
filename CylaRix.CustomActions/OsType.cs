/*
 * Operating system kind derived from MsiNTProductType, defaulting to Unknown.
 */
namespace CylaRix.CustomActions
{
    enum OsType
    {
        Unknown,
        Workstation,
        DomainController,
        Server,
    }
}
