/*
 * Keeps a private static array naming ten types from the protection, serialization, authentication
 * and password code; the class declares nothing else.
 */
using System;
using System.Net.NetworkInformation;
using Common;
using Security.Authentication;
using Security.Exceptions;
using Security.Interfaces;
using Security.Interfaces.Authentication;
using Security.Interfaces.Principals;
using Security.Methods.Passwords;
using Security.Protection;

namespace Security.Configuration.Components
{
    internal class SECURITY_PROTECTION_ComponentTypeSet
    {

        /// <summary>
        /// Entries are typeof references, so the array holds Type objects for the listed factories,
        /// interfaces, two protection classes, the serializer and the password key.
        /// </summary>
        static readonly Type[] _types =
        {
                typeof(ProtectionFactory),
                typeof(ISecurityStreamProtectionFactory),
                typeof(IAuthenticationContextExtensions),
                typeof(EncryptionFactory),
                typeof(Serialization.KeyExchange1675Serializer),
                typeof(IKeyCryptogram),
                typeof(Security.Protection.Aes3056Protection),
                typeof(Security.Protection.Aes2532Protection),
                typeof(IAuthenticationContext),
                typeof(PlainTextPasswordDerivedKey)
          };



    }





}
