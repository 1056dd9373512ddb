/*
 * Declares the contracts that tie an anchor's security state to its participants. A context
 * supplies the anchor bytes, its owner and identity lookup by index. Each participant exposes an
 * entry that holds its attachment records.
 */
using QUASADEX.Interfaces;
using QUASADEX.Operations;
using QUASADEX.Commands.Security;
using QUASADEX.Logging;
using QUASADEX.Security.Abstract;
using Cube;
using Cube.Exceptions;
using Cube.Interface;
using Cube.Interface.Security;
using Security;
using Security.Interfaces;
using Common;
using System;
using System.Collections.Generic;
using System.Security.Principal;
using QUASADEX.ContentTypes.Catalog;
using QUASADEX.Extensions;

namespace QUASADEX.Anchors.Abstract
{
	internal interface IAnchorSecurityContext
	{
		Byte[] Anchor { get; }
		IPrincipalHandle Owner { get; }

		/// <summary>
		/// ParticipantEntry calls this lazily with its own index to build its participant.
		/// </summary>
		IPrincipalHandle ResolveIdentity(String index);
	}

	internal interface IAnchorSecurityParticipant : IParticipant
	{
		IAnchorSecurityEntry Entry { get; }
	}

	internal interface IAnchorSecurityEntry
	{
		IEnumerable<AttachmentRecord> Records { get; }
	}
}
