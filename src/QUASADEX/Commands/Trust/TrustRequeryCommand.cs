/*
 * Declares a TrustCommand subtype without a syntax attribute, interfaces or members, so anything
 * it carries comes from TrustCommand.
 */
using QUASADEX.Attributes;
using QUASADEX.Commands.Trust;
using QUASADEX.Commands.Testing;
using QUASADEX.Commands.Testing.Results;
using QUASADEX.Commands.Storage;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Task;
using QUASADEX.Commands.Task.Results;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Namespace;
using QUASADEX.Commands.Storage.Parameters;
using QUASADEX.Interfaces;
using QUASADEX.StereoTypes.Trust;
using Common;
using QUASADEX;

namespace QUASADEX.Commands.Trust
	{
	public class TrustRequeryCommand : TrustCommand
		{
		}
	}
