/*
 * Declares operations on TrustStatement values: converting an argument under an ITrustScope,
 * building a statement from TrustElement items, and extracting an explicit one from a read-only
 * publication record. It also simplifies a list into one statement, lists signers and produces a
 * debug string. ConvertToTrustStatementOrCollection returns Object, so callers must type-test the
 * result.
 */
using System;
using System.Collections.Generic;

using DORLERIA;

using QUASADEX.Commands;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Security;
using QUASADEX.Commands.Trust;
using QUASADEX.Trust;

using Security;

namespace QUASADEX.Interfaces.Converter
{
    [Common.ObjectFactoryAttribute]
    public interface ITrustStatementConverter
    {
        Object ConvertToTrustStatementOrCollection(IExecutionContext ec, object argument, QUASADEX.Trust.ITrustScope scope);

        TrustStatement ConvertTrustElementsToStatement(IExecutionContext ec, IEnumerable<TrustElement> elist, ResolutionStatement accept = null, Object evidence = null);
        
        TrustStatement ExtractExplicitTrustStatement(IExecutionContext ec, IReadOnlyPublicationRecord pr, ITrustScope scope);

        TrustStatement Simplify(IEnumerable<TrustStatement> list);

        IEnumerable<ISecurityPrincipal> GetSigners(TrustStatement trust);

        ITrustScope ConvertToTrustScope(object argument);

        String ToDebugString(TrustStatement trust);
    }
}
