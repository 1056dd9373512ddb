using System;
using System.Collections.Generic;

using Common;

using QUASADEX.Commands;
using QUASADEX.Commands.Errors;
using QUASADEX.StereoTypes;

using QUASADEX.RuntimeTypes;

namespace QUASADEX.Configuration.CommandTypeSets
{
    // Framework Required Command Types
    // Minimal Types to allow transmission of a command using the DbQueryRequest

    public class MinimalCommandTypeSet : ITypeSet {
        /// <summary>
        /// Base types every command exchange needs: identifiers, type and object references,
        /// request, result and indication envelopes, status codes and error details.
        /// </summary>
        public IEnumerable<Type> GetTypes() {
            yield return typeof(BinaryIdentifier);
            yield return typeof(JsonBinaryIdentifier);

            yield return typeof(RuntimeTypeReference);
            yield return typeof(ObjectReference);

            // Request, result and indication are the envelopes every other command and result
            // travels in.
            yield return typeof(CommandRequest);
            yield return typeof(CommandResult);
            yield return typeof(IndicationMessage);

            yield return typeof(CommandStatusCode);

            // The error info types let a failure be returned in a result instead of breaking the
            // read.
            yield return typeof(ErrorInfo);
            yield return typeof(ExceptionErrorInfo);
            yield return typeof(ParserErrorInfo);
            yield return typeof(SourceLocation);

            yield return typeof(StereoType);                                    // StereoType and derived types required for serialization
            yield return typeof(UnknownStereoType);                             // of objects of unknown type.  Generic type only.
            // CommandSequence is in this minimal set as well.
            yield return typeof(CommandSequence);
        }
    }
}
