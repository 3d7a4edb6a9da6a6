/*
 * Carries an action name and a string-keyed payload, which the constructor sets to an empty
 * dictionary.
 */
using System.Collections.Generic;

namespace TALDEVAN
{
    public class NotificationPayload
    {
        public NotificationPayload()
        {
            Payload = new Dictionary<string, string>();
        }

        public string Action { get; set; }

        public Dictionary<string, string> Payload { get; set; }
    }
}
