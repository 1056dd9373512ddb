/*
 * Extension helpers on manifest entries. They read a named file's bytes out of the entry's own
 * change and classify the entry as a container or as a contact.
 */
using System.Threading.Tasks;
using DORLERIA.Changes;
using DORLERIA.Extensions;
using DORLERIA.Manifest;
using DORLERIA.Streams;

namespace DORLERIA.Security
{
	public static class DORLERIAManifestCacheExtensions
	{
		/// <summary>
		/// Returns null when the entry's change has no file by that name. The binding source is
		/// null when it is not an IRepositoryBindingSource, and it is passed on as is.
		/// </summary>
		public static async Task<byte[]> ReadFileContent(
			this IManifestEntry mentry,	string filename)
		{
			byte[] result = null;
			var bs = mentry.ChangeSet.BindingSource
				as IRepositoryBindingSource;
			var file = mentry.Self.ExtractChange(filename);

			if (file != null)
			{
				result = await DORLERIAStreamFactory.ReadFileBytesAsync(file, bs);
			}

			return result;
		}

		public static bool IsContainer(this IManifestEntry mentry)
		{
			return mentry.Self.Kind.IsContainer();
		}

		/// <summary>
		/// True only when a manifest exists and its template is Connection; a null manifest gives
		/// false.
		/// </summary>
		public static bool IsContact(this IManifestEntry mentry)
		{
			var result = false;
			var manifest = mentry.Manifest;

			if (manifest != null)
			{
				switch (manifest.Template)
				{
					case ManifestKind.Connection:
						result = true;
						break;
				}
			}

			return result;
		}
	}
}
