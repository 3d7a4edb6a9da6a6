/*
 * Pairs a numeric id with a description that Json.NET reads and writes under the key ResDesc.
 */
using Newtonsoft.Json;

namespace TALDEVAN.Logic.Models
{
    public class FunctionName
    {
        public int FunctionNameId { get; set; }

        [JsonProperty(PropertyName = "ResDesc")]
        public string Desctiption { get; set; }
    }
}
