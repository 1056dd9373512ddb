/*
 * A manifest group handle backed by a membership table supplied at construction. A null table
 * throws ArgumentNullException. Its kind is reported as the static group stereotype.
 */
using System;

using QUASADEX.Identity.Abstract;
using QUASADEX.Interfaces;
using QUASADEX.StereoTypes.Security;

namespace QUASADEX.Identity.Groups
{
	internal class StaticManifestGroupHandle : ManifestGroupHandle
	{
		protected override IMembershipTable Table { get; }

		public StaticManifestGroupHandle(IExecutionTarget et, IMembershipTable table) : base(et)
		{
			Table = table ?? throw new ArgumentNullException();
		}

		public override StereoType GetKind() { return new StaticGroupStereoType(); }
	}
}
