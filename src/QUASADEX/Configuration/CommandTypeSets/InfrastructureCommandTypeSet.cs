using QUASADEX.Commands.Identifiers;
using QUASADEX.Commands.Infrastructure;
using QUASADEX.Commands.Infrastructure.Results;
using QUASADEX.Commands.Storage;
using QUASADEX.Commands.Storage.Locators;
using Common;
using System;
using System.Collections.Generic;
using Platform = QUASADEX.Commands.Platform;

namespace QUASADEX.Configuration.CommandTypeSets
{
    /// <summary>
    /// Lists the infrastructure use-case results and commands.
    /// </summary>
    public class InfrastructureCommandTypeSet : ITypeSet
    {
        public IEnumerable<Type> GetTypes() => _types;

        /// <summary>
        /// InfrastructureCommand is taken through the Platform alias, which stands for
        /// QUASADEX.Commands.Platform. That picks this type over any type of the same name in the
        /// namespaces imported above.
        /// </summary>
        static readonly Type[] _types = new Type[]
        {
            typeof(InfrastructureUseCaseResult),
            typeof(InfrastructureUseCaseCollection),
            typeof(QUASADEX.Commands.Platform.InfrastructureCommand),
            typeof(InfrastructureManagerGetCommand),
            typeof(InfrastructureDomainAcquireCommand),
            typeof(InfrastructureRunCommand),
            typeof(InfrastructureUseCaseListCommand),
        };
    }
}
