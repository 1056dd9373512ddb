using static QUASADEX.Converter.CommonConverters;
using System;
using QUASADEX.RuntimeTypes;
using QUASADEX.Commands;

namespace QUASADEX.Serialization
{
    /// <summary>
    /// Convert the specified the value to ones that can serialize without exception.
    /// </summary>
    public static class SerializationConverter
    {
        /// <summary>
        /// Convert an argument to a value that can serialize without exception.
        /// </summary>
        /// <param name="argument"></param>
        /// <returns></returns>
        public static object MakeSerializable(object argument)
        {
            // Checks run in order, and the first matching kind is replaced.
            if (argument is Exception e)
            {
                return ErrorInfoConverter.GetErrorInfo(e);
            }
            if (argument is Type t)
            {
                return new PartialTypeReference(t);
            }
            // Reversed on read, where BinaryIdentifier results come back as SessionIdentifier.
            if (argument is SessionIdentifier sid)
            {
                return new QUASADEX.Commands.BinaryIdentifier { Data = sid.Data };
            }
            if (argument is JsonBinaryIdentifier jbi)
            {
                // A null or malformed B64Value makes Convert.FromBase64String throw.
                return new QUASADEX.Commands.BinaryIdentifier { Data = Convert.FromBase64String(jbi.B64Value) };
            }
            // Everything else, including null, is returned unchanged.
            return argument;
        }
    }
}
