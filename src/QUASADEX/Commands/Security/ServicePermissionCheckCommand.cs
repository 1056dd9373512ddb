/*
 * Builds a service permission check fluently: each With method appends to Scopes and returns the
 * same command, so calls chain.
 */
using System.Collections.Generic;
using QUASADEX.Commands.Identity.Locators;

namespace QUASADEX.Commands.Security;

public class ServicePermissionCheckCommand : SecurityCommand
    {
        public object Caller, NameRequested, Origin;
        public string ServiceName;

        public List<string> Scopes = new List<string>();
        public ServicePermissionCheckCommand WithScope(string scope)
        {
            this.Scopes.Add(scope);
            return this;
        }

        /// <summary>
        /// Duplicates are kept, and a null sequence makes AddRange throw ArgumentNullException.
        /// </summary>
        public ServicePermissionCheckCommand WithScopes(IEnumerable<string> scopes)
        {
            this.Scopes.AddRange(scopes);
            return this;
        }
    }
