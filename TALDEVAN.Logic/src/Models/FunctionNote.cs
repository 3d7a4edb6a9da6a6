/*
 * Note text for a function, attached to Booking.Note, with its id taken from the "FunctID" key.
 */
using Newtonsoft.Json;

namespace TALDEVAN.Logic.Models
{
    public class FunctionNote
    {
        [JsonProperty(PropertyName = "FunctID")]
        public int FunctionNoteId { get; set; }

        [JsonProperty(PropertyName = "FunctNotes")]
        public string Note { get; set; }
    }
}
