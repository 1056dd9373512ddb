/*
 * Wraps one profile descriptor so that it serves both as an OAuth configuration and as that
 * configuration's only service profile. GetServiceProfiles yields the binding itself. The profile
 * properties read through to the descriptor on each access.
 */
using Communication.Interfaces;
using Communication.Server.OAUTH.Commands;
using System;
using System.Collections.Generic;

namespace Communication.Server.OAUTH
{
    /// <summary>
    /// Provides an OAuth configuration exposing the single service profile
    /// described by an <see cref="OAuthProfileDescriptor"/>.
    /// </summary>
    internal class OAuthServiceBinding : IOAuthConfiguration, IServiceProvider, IOAuth2ServiceProfile
    {
        private readonly OAuthProfileDescriptor _descriptor;

        public OAuthServiceBinding(OAuthProfileDescriptor descriptor) => _descriptor = descriptor;

        public IEnumerable<IOAuth2ServiceProfile> GetServiceProfiles()
        {
            yield return this;
        }

        /// <summary>
        /// Returns this for any type that this class is or implements and null for every other
        /// type, with no fallback.
        /// </summary>
        public Object GetService(Type stype)
        {
            if (stype.IsAssignableFrom(GetType()))
                return this;
            return null;
        }

        public String Name => _descriptor.Name;

        public String ServerURL => _descriptor.ServerURL;

        public String ClientID => _descriptor.Name;

        public String ClientSecret => _descriptor.Secret;
    }
}
