/*
 * Single lookup surface for configuration: domain URIs, directory paths, script entries, service
 * locators, connection strings and application settings, each selected by a string key.
 */
using System.Collections.Generic;

using Common;

using QUASADEX;
using QUASADEX.Commands;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Identifiers;
using QUASADEX.Commands.Storage.Locators;


namespace QUASADEX.Interfaces
{
    [ObjectFactory]
    public interface IConfigurationBroker
    {
        #region Members

        /// <summary>
        /// The boolean result tells whether a URI was found, and the URI itself comes back through
        /// the out parameter.
        /// </summary>
        bool TryGetDomain(string domain, out string uri);

        bool TryGetDirectory(string kind, out string path);

        IEnumerable<IScriptConfigurationElement> GetScripts();

        /// <summary>
        /// Follows the same boolean-plus-out-parameter shape as the domain and directory lookups.
        /// </summary>
        bool TryGetScript(string key, out string cfsl);

        /// <summary>
        /// Needs the execution context in addition to the configuration name and the service
        /// specifier to build the locator.
        /// </summary>
        ServiceLocator GetServiceLocatorFromConfiguration(IExecutionContext ec, string name, ServiceSpecifier service);

        string GetConnectionString(string name);

        string GetAppSetting(string name);

        #endregion
    }
}
