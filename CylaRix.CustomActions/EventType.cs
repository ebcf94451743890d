/*
 * Installation stage being reported; its name ends the event key.
 */
namespace CylaRix.CustomActions
{
    enum EventType
    {
        Start,
        Finish,
        Rollback,
    }
}
