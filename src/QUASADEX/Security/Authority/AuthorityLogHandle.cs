/*
 * Abstract base for authority log handles. Each subclass decides in Report how an authority's
 * report is recorded, and the execution target is passed on to the manager base.
 */
using Security;
using Security.Interfaces;

using QUASADEX.Extensions;
using QUASADEX.Commands;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Factory;
using QUASADEX.StereoTypes.Managers;
using QUASADEX.Commands.Security.Report;
using QUASADEX.Handles;

namespace QUASADEX.Security.Authority
{
	abstract class AuthorityLogHandle : ManagerObject, IAuthorityLogHandle
	{
		public abstract void Report (IAuthorityHandle sender, AuthorityReport argument);

		protected AuthorityLogHandle (IExecutionTarget et) : base (et) {}
	}
}
