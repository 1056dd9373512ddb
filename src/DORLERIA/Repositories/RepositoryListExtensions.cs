/*
 * Builds repository binding sources by resolving each repository URI through
 * RepositoryManager.Lookup, and a null URI list yields an empty source. For a manifest entry, the
 * content repositories reported by its source are added first.
 */
using DORLERIA.Changes;
using DORLERIA.Manifest;
using DORLERIA.Streams;
using Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DORLERIA.Repositories
{
	public static class RepositoryListExtensions
	{
		public static IRepositoryBindingSource GetBindingSource(this IChangeContainer container)
		{
			var bindings = container.BindingSource ?? Enumerable.Empty<String>();
			return new RepositoryLocatorList(bindings.Select(p => RepositoryManager.Lookup(p)));
		}

		public static IRepositoryBindingSource GetBindingSource(IEnumerable<String> urilist)
		{
			var bindings = urilist ?? Enumerable.Empty<String>();
			return new RepositoryLocatorList(bindings.Select(p => RepositoryManager.Lookup(p)));
		}

		public static IRepositoryBindingSource GetContentRepositories(this IManifestEntry mentry)
		{
			var result = new RepositoryLocatorList(true);
			var content = mentry.Source?.GetContentRepositories(mentry.Path);
			
			if (content != null)
			{
				result.AddRange(content.GetRepositories());
			}

			var manifest = mentry.Manifest;
			if (manifest != null)
			{
				// The manifest's repositories are appended after the content repositories as one
				// nested binding source.
				result.Add(GetBindingSource(manifest.Repositories));
			}

			return result;
		}
	}
}
