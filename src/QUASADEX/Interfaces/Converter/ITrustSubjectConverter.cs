/*
 * Declares turning an argument into trust statements, either as a sequence through
 * ConvertToStatement or as one collection statement through ConvertToCollectionStatement.
 */
using System;
using System.Collections.Generic;

using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Deployment;
using QUASADEX.Commands.Namespace;
using QUASADEX.Commands.Security;
using QUASADEX.Commands.Trust;
using QUASADEX.Trust;
using DORLERIA;


namespace QUASADEX.Interfaces.Converter
{
    [Common.ObjectFactoryAttribute]
    public interface ITrustSubjectConverter
    {
        IEnumerable<TrustStatement> ConvertToStatement(IExecutionContext ec, object argument);

        TrustStatement ConvertToCollectionStatement(IExecutionContext ec, object argument);
    }
}
