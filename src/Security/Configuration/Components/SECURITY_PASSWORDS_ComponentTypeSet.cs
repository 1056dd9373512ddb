/*
 * Gathers the password-related types (the handle interface, factory, context, credentials, service
 * and key-handle class) into one private static array for this component set.
 */
using System;
using Security.Handles;
using Security.Interfaces.Passwords;

namespace Security.Configuration.Components {
    internal class SECURITY_PASSWORDS_ComponentTypeSet {
        private static readonly Type[] _types = {
            typeof(IPasswordHandle),
            typeof(PasswordFactory),
            typeof(IPasswordContextCredentials),
            typeof(IPasswordAuthenticationContext),
            typeof(IPasswordService),
            typeof(PlainTextPasswordKeyHandle)
        };
    }

}
