/*
 * Gives the base manifest cache its local file location, which is the execution target's platform
 * directory for manifest caches joined with the base class's DefaultFileName.
 */
using QUASADEX.Commands.Platform;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Catalog.Implementation.ManifestCache;
using Common;
using CommonIO = System.IO;

using System.IO;

namespace QUASADEX.Catalog.Cache
{
	internal class LocalManifestCache
		: ManifestCache0Z
	{
		//

		public LocalManifestCache(IExecutionTarget et)
			: base(
					et
				)
		{ }

		//

		protected override string GetLocalFilePath()
		{
			var path = Target.GetPlatformDirectory(
				new ManifestCacheDirectory()
				);

			return CommonIO.Path.Combine(
				path,
				DefaultFileName
			);
		}
	}
}
