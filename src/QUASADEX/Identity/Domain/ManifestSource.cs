/*
 * Lists manifest sources with values 1 to 4; 3 is not a separate bit, so these are not flags.
 */
using QUASADEX.Commands.Identity.Elements;
using QUASADEX.Interfaces;
using Cube;

namespace QUASADEX.Identity.Domain
{
	internal enum ManifestSource
	{ Web = 0x1, DomainCatalog = 0x2, SuperiorCatalog = 0x3, ManifestCache = 0x4 }
}
