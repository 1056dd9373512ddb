/*
 * Holds one namespace participant with identity, last update, state, source identifier and roles;
 * the source identifier cell gets the BinaryIdentifier class.
 */
using System;
using System.Collections.Generic;

using QUASADEX.Attributes;
using Common;
using QUASADEX;
using QUASADEX.RuntimeTypes;
using QUASADEX.Interfaces;

namespace QUASADEX.Commands.Namespace.Results
{
	public class NamespaceParticipantStatus
	{
		public IIdentityReference Identity;
		public DateTime? LastUpdate;
		public ObjectState State;

		[HtmlCellClass("BinaryIdentifier")]
		public BinaryIdentifier SourceID;

		public List< object> Roles;
	}
}
