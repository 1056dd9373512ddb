/*
 * Lists four error and error-reason types through an iterator. The class has no access modifier,
 * so it is internal to its assembly.
 */
using System;
using System.Collections.Generic;

using Common;

using QUASADEX.Commands;
using QUASADEX.Commands.Identifiers;
using QUASADEX.Commands.Errors;
using QUASADEX.Commands.Security;

namespace QUASADEX.Configuration.CommandTypeSets
{
    class ErrorTypeSet
    {
        public IEnumerable<Type> GetTypes()
        {
            yield return typeof(ErrorReason);
            yield return typeof(CertificateMissingReason);
            yield return typeof(ErrorInfo);
            yield return typeof(ExceptionErrorInfo);
        }
    }
}
