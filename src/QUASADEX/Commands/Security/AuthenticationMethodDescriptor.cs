using QUASADEX.Attributes;
using QUASADEX.Language.Syntax;
using System.Collections.Generic;
using Common;

namespace QUASADEX.Commands.Security
{
    /// <summary>
    /// Descriptor of an authentication method
    /// </summary>
    [SyntaxSpecification(@"
        AuthenticationMethodSpecifier . MethodSpecifier = $ .
        {
            PARAMETERS NameValueDictionarySyntax . Parameters = $ .
        |
            SERVICE ServiceLocator . AddLocator($) .
        |
            FOR DOMAIN dotted-string . Domain = MakeString($) .
        |
            GROUP general-string . Group = $ .
        |
            AS IdentitySpecifier . ServiceIdentity = $ .
        }
    ")]
    [HtmlConverter("AuthenticationMethodToHtmlConverter")]
    public class AuthenticationMethodDescriptor
    {
        /// <summary>
        /// References the method involved
        /// </summary>
        public AuthenticationMethodSpecifier MethodSpecifier;

        /// <summary>
        /// Identity of the service which evaluates the method usage
        /// </summary>
        public object ServiceIdentity;

        /// <summary>
        /// Parameters of the authentication method
        /// </summary>
        public NameValueDictionarySyntax Parameters;

        /// <summary>
        /// Descriptor list of services used in the authentication
        /// </summary>
        public List<ServiceLocator> Locators = new List<ServiceLocator>();

        /// <summary>
        /// Authentication domain to whom method applies
        /// </summary>
        public object Domain;

        /// <summary>
        /// Optional group qualifying the method. For example, when using basic authentication
        /// in a hosted domain, the default group name would be the Session and the embedded group
        /// is then Personal, meaning personal login and password credential space within the hosted
        /// session.
        /// </summary>
        public string Group;

        /// <summary>
        /// Adds a new service locator to the descriptor. Descriptor should have one end point,
        /// one transport method and one transport parameter, but more than one of the same type
        /// of locators may be added.
        /// </summary>
        /// <param name="locator"></param>
        private void AddLocator(ServiceLocator locator)
        {
            // Duplicate locators of one type are kept in order; nothing here enforces one end
            // point or one transport.
            Locators.Add(locator);
        }
    }

    /// <summary>
    /// Collection of method descriptors for various authentication options
    /// </summary>
    [HtmlConverter("AuthenticationMethodToHtmlConverter")]
    public class AuthenticationMethodCollection
    {
        /// <summary>
        /// List of method descriptors in the collection
        /// </summary>
        public AuthenticationMethodDescriptor[] Methods;
    }

}
