/*
 * Extends Json.NET's ISO date converter so that an integer token of 0 reads as default(DateTime),
 * even when the target is a nullable DateTime; all other tokens go through the base ISO handling.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace QUASADEX.Serialization.Json
{
    class QuasadexJsonDateTimeConverter : IsoDateTimeConverter
    {
        public override object ReadJson(JsonReader reader, Type type, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Integer && reader.Value is long && (long)reader.Value == 0)
            {
                //M3770-19: all dates of 0 ticks are read as DateTime.MinValue.

                return default(DateTime);
            }

            return base.ReadJson(reader, type, existingValue, serializer);
        }
    }
}
