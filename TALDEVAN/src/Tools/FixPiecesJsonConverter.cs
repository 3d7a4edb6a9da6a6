/*
 * Reads a JSON array of EventPieceModel into a List. If the direct read throws, it reads the array
 * again as an ObservableCollection and copies that into a List. Only reading is handled.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using static TALDEVAN.Models.EventModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TALDEVAN.Tools
{
    public class FixPiecesJsonConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Loading the token first lets the same JSON be read a second time in the fallback.
            var token = JToken.Load(reader);
            try
            {
                var list = serializer.Deserialize<List<EventPieceModel>>(token.CreateReader());
                return list;
            }
            catch
            {
                var list = serializer.Deserialize<ObservableCollection<EventPieceModel>>(token.CreateReader());
                return new List<EventPieceModel>(list);
            }
        }

        /// <summary>
        /// Because CanWrite is false, the serializer writes the value itself and never calls
        /// WriteJson.
        /// </summary>
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(List<EventPieceModel>);
        }
    }
}
