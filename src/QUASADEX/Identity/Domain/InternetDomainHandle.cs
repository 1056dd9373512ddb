#region Imports


using QUASADEX.Commands;
using QUASADEX.Commands.Cube;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Identifiers;

using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Identity;
using QUASADEX.Platform;

using QUASADEX.StereoTypes;

using Common;

#endregion Imports

namespace QUASADEX.Identity.Domain
	{ 
    internal class InternetDomainHandle
		: DomainHandle
		{
		#region Constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="InternetDomainHandle"/> class.
		/// </summary>
		/// <param name="parent">The parent domain manager</param>.
		/// <param name="domspec">The domain specifier.</param>
		public InternetDomainHandle(IDomainManager parent, InternetDomainSpecifier domspec)
			: base(parent, domspec)
			{
			}
		
		#endregion Constructor

		#region public Methods
		/// <summary>
		/// Returns a string that represents this internet domain handle.
		/// </summary>
		/// <returns>The handle's display name.</returns>
		public override string ToString()
			{
			// Gives a display name like "Internet(example.org)" for logs and messages.
			return "Internet(" + Name + ")";
			}
		#endregion public Methods
		}
	}
