/*
 * Named result codes returned by the native proxy library's exported functions.
 */
namespace CylaRix.Proxies
{
    internal enum ErrorType
    {
        SystemError = -3,
        StandardError = -2,
        UnknownError = -1,
        Success = 0
    }
}
