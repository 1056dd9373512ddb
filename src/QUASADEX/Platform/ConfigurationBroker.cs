using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

using QUASADEX;
using QUASADEX.Commands;
using QUASADEX.Configuration;
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Platform;
using Common;




namespace QUASADEX.Platform
{

    /// <summary>
    /// Platform specific API for configuration queries. The overall API as well as the platform
    /// dependent implementation are defined along the strickt interface separation. Therefor
    /// the broker API does not contain any platform-specific definitions.
    /// </summary>
    /// <remarks>
    /// IConfigurationBroker interafce is used as a service. It can be overriden by client applications
    /// </remarks>
    public abstract class ConfigurationBroker : IConfigurationBroker
    {
        /// <summary>
        /// Resolved once on first access and cached for the process lifetime; later service
        /// registrations are not picked up.
        /// </summary>
        private static readonly Lazy<IConfigurationBroker>                       _instance                               = new Lazy<IConfigurationBroker> ( () => ObjectFactory.GetService<IConfigurationBroker>() );

        public  static IConfigurationBroker                                      Instance                                => _instance.Value;

        /// <summary>
        /// Static settings shared by all brokers; they are plain properties with no
        /// synchronization.
        /// </summary>
        public  static string                                                    ConfigurationFile                                                { get; set; }
        public                 static bool                                                    UseWebConfiguration                              { get; set; }

        /// <summary>
        /// Status output exists only in VERBOSE builds, while warnings are always logged.
        /// </summary>
        [Conditional ( "VERBOSE" ) ] protected static void Status ( string message ) => Log.Debug ( "{0}", message );
                                     protected static void Warning ( string message ) => Log.Warning ( "{0}", message );

        public abstract string GetAppSetting ( string name );

        public abstract string GetConnectionString ( string name );

        public abstract IEnumerable<IScriptConfigurationElement> GetScripts();

        /// <summary>
        /// Resolves a service locator by configuration name within the given execution context.
        /// </summary>
        public abstract ServiceLocator GetServiceLocatorFromConfiguration(IExecutionContext ec, string name, ServiceSpecifier service);

        /// <summary>
        /// The Try methods return false instead of throwing when the key is not configured.
        /// </summary>
        public abstract bool TryGetDirectory(string kind, out string path);

        public abstract bool TryGetDomain ( string domain, out string text );

        public abstract bool TryGetScript(string key, out string cfsl);
    }
}
