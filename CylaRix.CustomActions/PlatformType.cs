/*
 * Architecture, inferred from which VersionNT property is set.
 */
namespace CylaRix.CustomActions
{
    enum PlatformType
    {
        Unknown,
        x64,
        x86,
    }
}
