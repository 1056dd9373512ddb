/*
 * Lets Newtonsoft.Json write exceptions. The serializer asks CanConvert whether a type is handled,
 * then WriteJson swaps the exception for the object from ErrorInfoConverter.GetErrorInfo and
 * serializes that object instead.
 */
using System;
using QUASADEX.Commands.Errors;
using static QUASADEX.Converter.CommonConverters;
using Newtonsoft.Json;

namespace QUASADEX.Serialization
{
    internal class QuasadexJsonExceptionConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            // Derived types also match, so every exception subclass goes through this converter.
            return typeof(Exception).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Exceptions are written as the error info object, not as their own fields; reading
            // back is not supported.
            if (value is Exception exception)
            {
                var error = ErrorInfoConverter.GetErrorInfo(exception);
                serializer.Serialize(writer, error);
            }
            else
            {
                // A null value also ends up here, because the type pattern never matches null.
                throw new InvalidOperationException("E3383-10: JSON converter expected [Exception].");
            }
        }
    }
}
