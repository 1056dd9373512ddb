#region Imports

using System;

using QUASADEX.Interfaces;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Identifiers;

using QUASADEX.StereoTypes.Cube;

using QUASADEX.Identity.Domain.Events;

#endregion Imports

namespace QUASADEX.Identity.Domain 
{ 
	/// <summary>
	/// [[Command Dispatch & Handles.cd | DomainHandleFactory ]]
	/// </summary>
	internal class DomainHandleFactory
		{
		/// <summary>
        /// Creates a domain handle based on the given domain specifier.
		/// This method supports
		/// - <see cref="QUASADEX.Commands.Identity.InternetDomainSpecifier" />
		/// </summary>
		/// <param name="parent">The parent domain manager.</param>
        /// <param name="domspec">The domain specifier value.</param>
        /// <returns>IDomainHandleInitialization.</returns>
        /// <exception cref="NotSupportedException">Only internet domain specifiers are currently supported.</exception>
		static public	IDomainHandleInitialization	Create(IDomainManager parent, DomainSpecifier domspec)
			{
			// Only internet specifiers are accepted; any other kind, null included, throws
			// NotSupportedException.
			if (domspec is InternetDomainSpecifier)		{	return new InternetDomainHandle(parent, domspec as InternetDomainSpecifier		);	}
			throw	new NotSupportedException("E2632-01: domain specifier [" + domspec + "] was not supported.");
			}
		}
	}
