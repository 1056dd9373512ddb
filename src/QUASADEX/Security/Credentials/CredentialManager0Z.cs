using System.Collections.Generic;
using System.Linq;
using QUASADEX.Commands.Security.Passwords;
using QUASADEX.Extensions;
using QUASADEX.Handles;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Security;
using QUASADEX.Security.Operations;

namespace QUASADEX.Security.Credentials
{
	/// <summary>
	/// Holds the password containers loaded as credential sources and searches them in the order
	/// they were registered.
	/// </summary>
	internal abstract class CredentialManager0Z : ManagerObject, ICredentialManager
	{
		private readonly List<IPasswordContainer> _containers;

		protected CredentialManager0Z(IExecutionTarget et)
			: base(et)
		{
			_containers = new List<IPasswordContainer>();
		}

		public IEnumerable<IPasswordContainer> Containers
		{
			get
			{
				lock (Lock)
					return _containers.ToList();
			}
		}

		/// <summary>
		/// Loads the source as a password container owned by owner and registers it.
		/// </summary>
		public object RegisterSource(object argument, IPrincipalHandle owner = null)
		{
			IPasswordContainer container;

			using (var ec = Target.CreateContext())
				container = new PasswordContainerLoadOperation(ec).WithOwner(owner).Load(argument);

			lock (Lock)
				_containers.Add(container);
			AddDependOn(container);
			return container;
		}

		public PasswordSearchResultCollection LookupPassword(PasswordSearchArgument argument)
		{
			var result = new PasswordSearchResultCollection();

			foreach (var container in Containers)
				result.Items.AddRange(container.Search(argument));
			return result;
		}
	}
}
