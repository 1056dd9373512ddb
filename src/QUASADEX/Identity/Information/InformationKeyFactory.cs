/*
 * Builds an InformationKey from a loosely typed identifier set through fluent With calls. Result
 * runs ValidateResult once, on first read, and caches the key or the exception, so later With
 * calls no longer change it. ValidateResult rewrites the identifier step by step: a string becomes
 * a stereotype instance, and a stereotype, type or service specifier becomes a key. It stops when
 * it holds an InformationKey or throws an ArgumentException.
 */
#region


using System;

using Common;

using QUASADEX.Commands;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Catalog.Results;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Storage;
using static QUASADEX.Converter.CommonConverters;
using QUASADEX.Extensions;
using QUASADEX.Identity.Operations;
using QUASADEX.Interfaces;

using QUASADEX.StereoTypes;
using QUASADEX.StereoTypes.Information;
using QUASADEX.Trust;

#endregion

namespace QUASADEX.Identity.Information
{
    /// <summary>
    /// Implements the creation of an information search key
    /// </summary>
    public class InformationKeyFactory
    {
        public InformationKeyFactory()
        {
           _result = new Lazy<InformationKey>(ValidateResult);
        }
        /// <summary>
        /// Defines the identifier associated with the search definition.
        /// </summary>
        /// <param name="argument">The argument.</param>
        /// <returns>InformationKeyFactory.</returns>
        public InformationKeyFactory WithIdentifier(object argument)
        {
            P.Identifier = argument;
            return this;
        }
        /// <summary>
        /// Defines the service associated with the search arguments.
        /// </summary>
        /// <param name="argument">The argument.</param>
        /// <returns>InformationKeyFactory.</returns>
        public InformationKeyFactory WithService(object argument)
        {
            P.Service = argument;
            return this;
        }
        /// <summary>
        /// Defines the service instance associated with the search arguments.
        /// </summary>
        /// <param name="argument">The argument.</param>
        /// <returns>InformationKeyFactory.</returns>
        public InformationKeyFactory WithInstance(string argument)
        {
            P.Instance = argument;
            return this;
        }
        /// <summary>
        /// Gets the result.
        /// </summary>
        /// <value>The result.</value>
        public InformationKey Result => _result.Value;
        /// <summary>
        /// Validates the result.
        /// </summary>
        /// <returns>InformationKey.</returns>
        /// <exception cref="System.ArgumentException"></exception>
        private InformationKey ValidateResult()
        {
            var argument = P.Identifier;
            // Each branch returns, throws, or replaces argument and loops again. For example,
            // "Name" becomes a PersonaCommonNameInformation, then an InformationKey of that type
            // with null service and instance, which is then returned.
            for (; ; )
            {
                // A null identifier, including one never set, is rejected.
                if (argument == default) throw new ArgumentException($"E3605-02: information identifier argument required.");
                if (argument is InformationKey key) return key;
                if (argument is string skind)
                {
                    // Matching ignores case. Both telefone and presence select the presence kind,
                    // and any other string throws.
                    switch (skind.ToLower())
                    {
                        case "mail":
                            argument = new MailRelaySettingsInformation();
                            continue;
                        case "name":
                            argument = new PersonaCommonNameInformation();
                            continue;
                        case "description":
                            argument = new PersonaDescriptionInformation();
                            continue;
                        case "telefone":
                        case "presence":
                            argument = new PersonaPresenceInformation();
                            continue;
                        default:
                            throw new ArgumentException($"E2206-02: unable to use {skind.Quote()} as an information kind identifier.");
                    }
                }
                if (argument is InformationStereoType informationkind)
                {
                    argument = new InformationKey(informationkind);
                    continue;
                }
                // A service specifier yields a service credential key whose service is the
                // specifier's runtime type and whose instance comes from WithInstance.
                if (argument is ServiceSpecifier)
                {
                    argument = new InformationKey(typeof(ServiceCredentialInformation),argument.GetType(),P.Instance);
                    continue;
                }
                if (argument is Type type)
                {
                    // Only types deriving from InformationStereoType are accepted; any other type
                    // throws.
                    if (typeof(InformationStereoType).IsAssignableFrom(type))
                    {
                        argument = new InformationKey(type, null, null);
                        continue;
                    }
                    throw new ArgumentException($"E3606-09: information key argument [{type.Name}] was not accepted.");
                }
                // Any argument of another type cannot be converted.
                throw new ArgumentException($"E2206-01: unable to use [{argument}] as an information kind identifier.");
            }
        }
        /// <summary>
        /// Parameters...
        /// </summary>
        ///
        protected class Parameters
        {
            /// <summary>
            /// Filled by the With methods and read by ValidateResult on the first Result access.
            /// </summary>
            public object Identifier;
            public object Service;
            public string Instance;
        }
        /// <summary>
        /// Parameters
        /// </summary>
        ///
        protected readonly Parameters P = new Parameters();


        private readonly Lazy<InformationKey> _result;
    }
}
