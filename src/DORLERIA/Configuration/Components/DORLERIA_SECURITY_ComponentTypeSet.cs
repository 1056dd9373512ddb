/*
 * Holds a fixed, private array of component types from the security assembly, covering concrete
 * classes and interfaces alike.
 */
using System;


namespace DORLERIA.Configuration.Components
{
    /// <summary>
    /// <para>Lists the component types provided by the security
    /// assembly.</para>
    /// </summary>
    internal class DORLERIA_SECURITY_ComponentTypeSet
    {
        /// <summary>
        /// The type list sits between the BEGIN and END marker comments; add or remove entries only
        /// between them and leave both markers in place.
        /// </summary>
        private	static readonly	Type [] _types = new Type []
		{
        /*[!BEGIN:FCS_DORLERIA_SECURITY_CLASS!]*/
typeof(DORLERIA.Security.PfxProtectionService),typeof(DORLERIA.Security.PfxSecurityCredential),typeof(DORLERIA.Security.DORLERIASecurityContextExtensions),typeof(DORLERIA.Security.DORLERIACertificateManager),typeof(DORLERIA.Security.IGroupSecurityFactory),typeof(DORLERIA.Security.ICertificateResolver),typeof(DORLERIA.Security.Data.SecurityContainerResult)        /*[!END:FCS_DORLERIA_SECURITY_CLASS!]*/
		};
    }
}
