/*
 * A group whose members are fixed when it is built. Duplicates are removed through a hash set.
 * Members returns a new list on every read, so callers cannot change the stored set. The label can
 * be set freely.
 */
using System.Collections.Generic;
using System.Linq;
using Common;

using QUASADEX.Commands;
using QUASADEX.Commands.Identity;

using QUASADEX.Identity.Abstract;
using QUASADEX.Interfaces;
using QUASADEX.StereoTypes.Security;

namespace QUASADEX.Identity.Groups
{
	internal class SimpleGroupHandle : GroupHandle, IHandleObjectWithLabel
	{
		#region Properties
		public override IEnumerable<IPrincipalHandle> Members { get { return _members.ToList(); } }

		public string Label { get; set; }
		#endregion
		#region Constructors
		public SimpleGroupHandle(IExecutionTarget et, IEnumerable<IPrincipalHandle> members) : base(et)
		{
			_members = new HashSet<IPrincipalHandle>(members);
		}
		#endregion

		public override StereoType GetKind() { return new SimpleGroupStereoType(); }

		#region Fields
		readonly HashSet<IPrincipalHandle> _members;
		#endregion
	}
}
