/*
 * Contracts for a path-keyed manifest cache. Sources are registered under a path and supply change
 * sets, content streams and repository bindings. The cache returns entries by path and can
 * invalidate a path, optionally with everything below it. Each entry exposes its change set,
 * source and manifest, and reads content by a path relative to itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

using DORLERIA.Changes;
using DORLERIA.Streams;

namespace DORLERIA.Manifest
{
	public interface IManifestCache : IServiceProvider
	{
		void RegisterSource(IManifestSource source, IEnumerable<string> path);
		Task<IManifestEntry> GetEntry(IEnumerable<string> path);
		void Invalidate(IEnumerable<string> path, bool recurse);
	}

	public interface IManifestEntry
	{
		ChangeSet ChangeSet { get; }
		string[] Path { get; }
		IServiceProvider Parent { get; }
		IPublicationManifest Manifest { get; }
		Change Self { get; }
		IManifestSource Source { get; }
		bool WasDiscarded { get; }

		Task IsReady();
		Task<Stream> ReadContent(IEnumerable<string> relativepath);
	}

	public interface IManifestSource
	{
		Task<ChangeSet> ReadChangeSet(string[] path);
		Task<Stream> ReadContent(IEnumerable<string> path);
		IRepositoryBindingSource GetContentRepositories(IEnumerable<string> path);
	}
}
