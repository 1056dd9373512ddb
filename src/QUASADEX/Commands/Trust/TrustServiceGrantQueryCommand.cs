/*
 * TrustCommand subtype without a syntax attribute, adding only an untyped Actor field that stays
 * null until assigned.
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
	public class TrustServiceGrantQueryCommand : TrustCommand
		{
		public object Actor;
		}
	}
