/*
 * Serialized shape of one event: its name, a count and string segmentation.
 */
using System.Collections.Generic;

namespace CylaRix.CustomActions
{
    class EventData
    {
        public string key;
        public uint count;
        public IDictionary<string, string> segmentation;
    }
}
