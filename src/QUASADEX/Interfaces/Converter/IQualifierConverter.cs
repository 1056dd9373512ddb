/*
 * Declares operations on IQualifier values: building them from arguments, evaluating variables in
 * them, combining a sequence into one, and simplifying them. It also projects them to digest
 * collections, session identifiers, strings and a debug string. EvaluateVariables and Simplify
 * each return an IQualifier, so their results can be passed on to further qualifier members.
 */
using System;
using System.Collections.Generic;

using QUASADEX.Commands;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Database;
using QUASADEX.Commands.Deployment;
using QUASADEX.Commands.Publication;
using QUASADEX.Commands.Security;

using DORLERIA;


namespace QUASADEX.Interfaces.Converter
{
    [Common.ObjectFactoryAttribute]
    public interface IQualifierConverter
    {
        DigestCollection ConvertToDigestCollection(IExecutionContext ec, object argument);

        DigestCollection TranslateKeywords(IQualifier qualifier);

        IQualifier TranslateToQualifier(IExecutionContext ec, object argument);

        IQualifier EvaluateVariables(IExecutionContext ec, IQualifier qualifier);

        IEnumerable<string> ConvertToString(object argument);

        IQualifier CombineURISequence(IEnumerable<IQualifier> elements);

        IEnumerable<SessionIdentifier> TranslateToSessionIdentifiers(IQualifier qualifier);

        String ConvertToDebugString(IQualifier c);

        IQualifier Simplify(IQualifier qualifier);
    }
}
