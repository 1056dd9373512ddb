/*
 * Collects the files to be included in a publication manifest, keyed by file name. Add with a URI
 * resolves it through a file-system projector: the working directory or workspace for local URIs,
 * or the local file system for "file" URIs. It asks that projector for the file's stats and
 * records a ProjectorIncludeFile. Add with a stream wraps the supplied content as a
 * StaticIncludeFile. Both overloads go through SetIncludeFile, which replaces any earlier entry of
 * the same name but carries its disposition into the new one. The projectors, WorkingDirectory and
 * RelativePath must be set before a URI is added that needs them.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Common;

using DORLERIA.Changes;
using DORLERIA.Content;
using DORLERIA.Converters;

using DORLERIA.FileSystems;

namespace DORLERIA.Manifest.Builder
{
	/// <summary>
	/// IncludeFiles read the contents and structure of file-system directories and individual files and adds the structural metadata as included elements in the publication manifest.
	/// </summary>
	public abstract class IncludeFile
	{
		public IncludeDisposition Disposition { get; set; }
		public Change Element { get; }

		public String Name => Element.Name;
		public IncludeFile(Change e) { this.Element = e; }
	}

	public class ProjectorIncludeFile : IncludeFile
	{
		public IFileSystemProjector Projector { get; }
		public string RelativePath { get; }
		/// <summary>
		/// Joins the projector URI and the element name with a slash, so projector URI "a/b" and
		/// name "x.txt" give "a/b/x.txt".
		/// </summary>
		public string URI { get => Projector.URI + "/" + Name; }

		public ProjectorIncludeFile(Change e, IFileSystemProjector projector, string relpath) : base(e)
		{
			this.Projector = projector ?? throw new ArgumentNullException(nameof(projector));
			this.RelativePath = relpath ?? throw new ArgumentNullException(nameof(relpath));
		}
	}
	/// <summary>
	/// Included file, which is provided as created node and content.
	/// </summary>
	public class StaticIncludeFile : IncludeFile
	{
		public StaticIncludeFile(string name, Stream content) : base(CreateElement(name, content))
		{
		}

		private static Change CreateElement(string name, Stream content)
		{
			// Pinned for the builder's life: the publication reads it first, and the content would
			// close its stream then, before the manifest's folder is written.
			var result = new AdHocStreamContent(content, owner: true);
			result.Pin(result);
			return ChangeSetFactory.File(name, result);
		}
	}

	public class IncludeFiles
	{
		private readonly Dictionary<String, IncludeFile> _files;

		public String RelativePath { get; set; }
		public String WorkingDirectory { get; set; }
		public IFileSystemProjector Working { get; set; }
		public IFileSystemProjector Workspace { get; set; }
		public IFileSystemProjector LocalFileSystem { get; set; }
		public int Count { get => _files.Count; }
		public IEnumerable<IncludeFile> Files { get => _files.Values; }
		public IncludeFiles()
		{
			this._files = new Dictionary<string, IncludeFile>();
		}

		public IncludeFile Add(String uri, IncludeDisposition disposition = IncludeDisposition.Unspecified)
		{
			// The discriminator classifies the URI relative to WorkingDirectory and supplies its
			// relative path and file name.
			UriDiscriminator discriminator = new UriDiscriminator(uri, WorkingDirectory);
			IncludeFile file = null;
			IFileSystemProjector projector;

			var pathname = discriminator.RelativePath;

			if (discriminator.IsLocal)
			{
				if (discriminator.InWorkingDirectory)
				{
					projector = this.Working ?? throw new NotSupportedException("E4957-08: working directory not supported.");
					// Working-directory paths are prefixed with RelativePath so the path handed to
					// the projector is relative to its root.
					pathname = PathBuilder.Combine(RelativePath, discriminator.RelativePath);
				}
				else
				{
					projector = this.Workspace ?? throw new NotSupportedException("E4957-59: workspace not supported.");
				}
			}
			else
			{
				// Non-local URIs are accepted only with the "file" scheme; any other scheme
				// throws.
				switch (discriminator.URI.Scheme)
				{
					case "file":
						projector = this.LocalFileSystem ?? throw new NotSupportedException("E4957-10: local file-system projector unavailable.");
						break;
					default: throw new NotSupportedException("E4957-11: URI scheme " + discriminator.URI.Scheme.Quote() + " was not supported.");
				}
			}
			Change c = projector.Stats(pathname);
			// Both a missing entry and an entry whose kind is not user-visible are reported as not
			// found.
			if (c == null || !c.Kind.IsUserVisible())
			{
				throw new System.IO.FileNotFoundException("E4957-09: include file " + uri.Quote() + " was not found.");
			}
			file = new ProjectorIncludeFile(c, projector, pathname);
			file.Disposition = disposition;
			// Entries are keyed by file name only, so two URIs that end in the same name replace
			// one another.
			SetIncludeFile(discriminator.FileName, file);

			return file;
		}

		public IncludeFile Add(String name, Stream content)
		{
			IncludeFile file = new StaticIncludeFile(name, content);
			// Static files are keyed by the name of the element they create.
			SetIncludeFile(file.Name, file);
			return file;
		}

		public bool Contains(string name) => _files.ContainsKey(name);

		private void SetIncludeFile(String filename, IncludeFile argument)
		{
			var disposition = IncludeDisposition.Unspecified;
			if (this._files.TryGetValue(filename, out IncludeFile found))
			{
				disposition = found.Disposition;
			}
			// The new disposition is OR-ed with the one held by any replaced entry of the same
			// name, so an earlier disposition is kept.
			argument.Disposition = disposition | argument.Disposition;
			this._files[filename] = argument;
		}
	}
}
