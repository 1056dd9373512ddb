/*
 * Implements shell commands. Each command has a static Parse that runs a small state machine over
 * its tokens to fill in a model, and an Execute or ExecuteAsync that runs that model against an
 * IInstructionContext. Contact lookup hashes its search terms, searches repositories and keeps the
 * account manifests whose UPN matches, optionally adding them to contacts. Copy and move build one
 * destination change-set from every source, write it, then write any deletes that belong to other
 * projectors. Delete recalls publications before it unmounts or removes the target. The remaining
 * commands print diagnostics, set trace flags, create or list directories, or map a drive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DORLERIA.Changes;
using DORLERIA.Collections;
using DORLERIA.Extensions;
using DORLERIA.FileSystems;
using DORLERIA.Interfaces;
using DORLERIA.Manifest;
using DORLERIA.Publications;
using DORLERIA.Repositories;
using DORLERIA.Shell.Abstract;
using DORLERIA.Shell.Attributes;
using DORLERIA.Streams.Abstract;
using Common;
using Common.Collections;
using Security.Context;

namespace DORLERIA.Shell.Model
{
	/// <summary>
	/// Results is filled only by ExecuteAsync and is never cleared here, so it holds whatever
	/// matching manifest entries the runs so far have found.
	/// </summary>
	[CommandName("contact-lookup", "cad")]
	class ContactLookupInstruction : InstructionModelAsync
	{
		public ContactLookupInstruction()
		{
			Repositories = new OrderedSet<IRepositoryLocator>();
			SearchArguments = new OrderedSet<string>();
			Results = new List<IManifestEntry>();
		}
		public string ActorUserName { get; set; }
		public bool ShouldAddToContacts { get; set; }
		public OrderedSet <IRepositoryLocator> Repositories { get; }
		public List<IManifestEntry> Results { get; }
		public OrderedSet<string> SearchArguments { get; }
		/// <summary>
		/// State 1 reads switches and search terms, and state 2 takes the token after "-r" as a
		/// repository name resolved through RepositoryManager.Lookup. For example, "-r main -c
		/// alice" gives one repository, ShouldAddToContacts true and the search argument "alice". A
		/// trailing "-r" with nothing after it adds no repository. Any other token that starts with
		/// "-" throws.
		/// </summary>
		public static ContactLookupInstruction Parse (IEnumerable<string> tokens)
		{
			int state = 1;
			var cli = new ContactLookupInstruction();
			foreach (string t in tokens)
				switch (state)
				{
					case 1: switch (t)
						{
							case "-r":
								state = 2;
								break;
							case "-c":
								cli.ShouldAddToContacts = true;
								break;
							default:
								if (t.StartsWith ("-"))
									throw new ArgumentException ("E4953-10: lookup switch " + t.Quote () + " was not accepted.");
								cli.SearchArguments.Add (t);
								break;
						}
						break;
					case 2:
						cli.Repositories.Add (RepositoryManager.Lookup (t));
						state = 1;
						break;
				}
			return cli;
		}
		public override async Task ExecuteAsync (IInstructionContext ic)
		{
			// Repositories named on the command line replace the context defaults instead of
			// adding to them. The emptiness check runs after that choice, so it fails only when
			// both are empty.
			var repositories = Repositories.Any () ? Repositories : ic.GetDefaultRepositories ();
			var actor = ic.GetSecurity (ActorUserName);

			if (!repositories.Any ())
				throw new ArgumentException ("E4523-11: repository required.");

			// Search terms are sent only as SHA-256 anchors. The plain text is kept in
			// SearchArguments for the match check below.
			var anchors = SearchArguments.Select (e => e.ToSHA256()).ToArray();
			ic.Print ("-- searching " + anchors.Length.ToString() + " anchor(s) ...");
			var pr = await new SearchTask (ic.GetRAC (actor)).WithRepositories (repositories).WithAnchors (anchors).Start ();
			ic.Print ("-- found " + pr.Manifests.Length.ToString() + " manifest(s) ...\n" + pr.Manifests.ToDebugString ());
			foreach (var mheader in pr.Manifests)
			{
				// Each returned header is resolved through the manifest cache by its content key.
				// A cache miss leaves mentry null, and the null-conditional chain then makes
				// manifest and upn null.
				var mentry = await ic.Collections.ManifestCache.GetSearchEntry (mheader.ContentKey);
				var manifest = mentry?.Manifest;
				// Only manifests of the AM template have their UPN read. Any other template gives
				// a null upn and is skipped.
				var upn = manifest?.Template == Manifest.ManifestKind.AM? manifest.GetPropertyText ("UPN") : null;
				// A manifest is kept only when its own UPN text equals one of the original search
				// arguments, not merely because the search returned it.
				if (manifest != null && upn != null && SearchArguments.Contains (upn))
				{
					ic.Print ($"D4953-12: {upn,-36}|{manifest.DisplayName}");
					Results.Add (mentry);
				}
			}
			// Contacts are added only after every manifest has been checked. If no IContactManager
			// service is present, the exception comes after the matches have already been printed
			// and stored in Results.
			if (ShouldAddToContacts)
			{
				if (!ic.Collections.TryGetService<IContactManager> (out var contacts))
					throw new NotSupportedException ("E4953-15: contacts management not supported.");
				foreach (var mentry in Results)
					await contacts.Add (mentry, true);
			}
		}
	}
	/// <summary>
	/// Copy and move share this class, and DeleteAfter is the only setting that tells them apart.
	/// </summary>
	[CommandName("copy", "move")]
	public class CopyInstruction : InstructionModel
	{
		public List<PathSpecModel> Sources { get; } = new List<PathSpecModel>();
		public PathSpecModel Destination { get; set; }
		public bool DeleteAfter { get; set; }
		public bool Overwrite { get; set; }
		// a move's deletes in source projectors other than the destination's, written after the copy
		readonly List<KeyValuePair<IFileSystemProjector, Changes.Change>> _sourcedeletes = new List<KeyValuePair<IFileSystemProjector, Changes.Change>> ();
		public CopyInstruction()
		{
		}
		/// <summary>
		/// Each bare token is held in lastpath for one step, so the final bare token can become the
		/// destination when "-d" is absent. "a b c" gives sources a and b with destination c, and
		/// "-d c a b" gives destination c with sources a and b. "-l" marks only the next path as
		/// local, while "-ld" marks the destination as local. A second destination throws.
		/// </summary>
		public static CopyInstruction Parse (IEnumerable<string> tokens, string command)
		{
			int state = 1;
			var ci = new CopyInstruction ()
			{
				DeleteAfter = "move" == command
			};
			PathSpecModel lastpath = null;
			PathSpecModel destination = null;
			bool islocalpath = false;
			foreach (string t in tokens)
			{
				if (state == 1)
				{
					if (t.StartsWith ("-"))
						switch (t)
						{
							case "-d":
							case "--destination":
								state = 2;
								break;
							case "-l":
								islocalpath = true;
								break;
							case "-ld":
								islocalpath = true;
								state = 2;
								break;
							case "-ox":
							case "--overwrite-existing":
								ci.Overwrite = true;
								break;
							case "-v":
							case "--verbose":
								ci.Verbose = true;
								break;
							default:
								throw new ArgumentException ("E4520-09: option " + t.Quote () + " was not supported.");
						}
					else
					{
						if (lastpath != null)
							ci.Sources.Add (lastpath);
						lastpath = new PathSpecModel (t, islocalpath);
						islocalpath = false;
					}
				}
				else if (state == 2)
				{
					if (destination != null)
					{
						throw new ArgumentException ("E4520-16: destination was already set.");
					}
					destination = new PathSpecModel (t, islocalpath);
					islocalpath = false;
					state = 1;
				}
			}
			// With no "-d", the last bare token is the destination. So a lone token such as "a"
			// becomes the destination, leaves no sources and fails the check below.
			if (destination == null)
				destination  = lastpath;
			else if (lastpath != null)
				ci.Sources.Add (lastpath);
			if (!ci.Sources.Any ())
				throw new ArgumentException ("E5255-09: no sources specified.");
			if (destination == null)
				throw new ArgumentException ("E5255-09: destination required.");
			ci.Destination = destination;
			return ci;
		}
		/// <summary>
		/// Every source is folded into the one destination change-set before a single write. The
		/// deletes for other projectors run only after that write returns, so a failed write leaves
		/// those sources in place.
		/// </summary>
		public override void Execute (IInstructionContext ic)
		{
			Required (Destination != null, "E4520-23: destination required.");
			var dfs = GetDestinationProjector (ic);
			var dcset = ChangeSetFactory.CreateChangeSet();	// change-set for destination FS
			foreach (var source in Sources)
				IncludeSource (ic, dcset, source, dfs);

			Trace (Verbose, "R5158-15: applicable change-set:", new object [] { dcset.ToDebugString() });
			try
			{
				dcset = dfs.IO.Write(dcset);
			}
			catch (Exception ex)
			{
				// The pending change-set is logged with the exception before it is rethrown with
				// its stack trace preserved.
				Trace (true, LogSeverity.Highlight, "M4520-17: copy instruction failed:", new object [] { ex, dcset.ToDebugString() });
				throw ex.PreserveStackTrace();
			}
			// Each queued delete is written as its own one-element change-set to the projector it
			// came from. An exception here stops the deletes that follow.
			foreach (var d in _sourcedeletes)
				d.Key.IO.Write (ChangeSetFactory.CreateChangeSet ().WithElement (d.Value));
		}
		/// <summary>
		/// A local destination must already exist as a directory, and its projector is rooted at
		/// that directory. A non-local destination uses the context's non-local projector.
		/// </summary>
		IFileSystemProjector GetDestinationProjector (IInstructionContext ic)
		{
			IFileSystemProjector dfs;

			if (Destination.IsLocal)
			{
				// destination must exist on the local file system.
				if (!System.IO.Directory.Exists (Destination.PathString))
					throw new System.IO.DirectoryNotFoundException ("E5056-18: local directory not found.");
				dfs = new LocalFileSystemProjector (Destination.PathString);
			}
			else
			{
				dfs = ic.GetProjector (false);
			}

			return dfs;
		}
		/// <summary>
		/// Stats the destination path and reports its kind. A missing path yields Create, and
		/// Collection is folded into Folder so callers test for a single container kind.
		/// </summary>
		Changes.Template GetDestinationDisposition (IFileSystemProjector dfs, PathSpecModel destination)
		{
			// a local destination's projector is rooted at the destination itself
			var info = dfs.IO.GetStats (destination.IsLocal ? destination.Segments.Skip (Destination.Segments.Length) : destination.Segments);
			var disposition = info?.Kind ?? Changes.Template.Create;
			disposition = disposition == Changes.Template.Collection ? Changes.Template.Folder : disposition;
			return disposition;
		}
		void IncludeSource (IInstructionContext ic, Changes.ChangeSet dcset, PathSpecModel source, IFileSystemProjector dfs)
		{
			Required (source != null, "E4520-22: source required.");
			Changes.ChangeSet scset;                          // change-set for object(s) sourced in the source FS
			var sfs = ic.GetProjector (source.IsLocal);       // source file system
			var sourcepath = source.PathString;               // path desired in the source of the copy
			PathSpecModel sourcebase;                       // path to the base object of the copy
			Changes.Template sourcetype;                                // type of base object of the copy
			// A BlockLocation source is copied as one object, with its container as the base. A
			// container source is read as its contents. Any other kind, or a missing source,
			// throws.
			Changes.Change  sourceobject = sfs.Stats (sourcepath);
			if (sourceobject != null)
			{
				sourcetype = sourceobject.Kind;
				if (sourceobject.Kind == Changes.Template.BlockLocation)
				{
					// for BLOCKPATH references, base object is the container
					sourcebase = PathSpecModel.GetContainer (source);
					scset = sfs.IO.Read (new ReadOptions (sourcepath) { IncludeSelf = true });
				}
				else if (sourceobject.Kind.IsContainer())
				{
					// otherwise, base object is the source object
					sourcebase = source;
					scset = sfs.IO.Read(new ReadOptions(sourcepath));
				}
				else
				{
					throw new System.IO.FileNotFoundException ("E4520-21: object " + sourcepath.Quote () + " can not be copied.");
				}
			}
			else
				throw new System.IO.FileNotFoundException ("E4274-02: file " + sourcepath.Quote() + " was not found.");

			// impose a global creation time on all elements of the source change-set.
			var itime = UniqueTimeSource.GetUniqueTime();
			foreach (var element in scset.Elements)
				element.WithIncarnation (itime);

			// the source lchange is fetched only if the source is a blockpath object;
			// otherwise, lchange is null.
			var lchange = sourcetype == Changes.Template.BlockLocation? scset.Elements.TheOneAndOnly() : null;

			// special algorithm: we are copying a file into a directory, but we do not know before hand
			// if the user gave us a full file path, or a directory.
			// given file.ext --> C:\Results\ --> OK just copy "file.ext"
			// given path-existing-file1.ext --> C:\Results --> replace existing file? if -ox, OK copy; otherwise ERROR since target file exists.
			// given path-with-subdirs --> C:\Results --> replace subdirs? if -ox, OK copy; othewise ERROR since target path exists.

			// based on the object determined above.

			var destination = Destination;
			// When the destination is an existing folder, the object keeps its name inside it and
			// the disposition is rechecked at that path. Otherwise the destination's last segment
			// becomes the new name and its container becomes the target. For example, copying
			// "a/file.ext" to a missing "x/new.ext" gives Create, so the element is renamed
			// "new.ext" under "x".
			Changes.Template destinationdisposition = GetDestinationDisposition (dfs, destination);
			var destinationpath = destination;

			Trace (Verbose, "M5120-11: destination " + destination.PathString.Quote() + " disposition " + destinationdisposition.ToString() + " " + lchange?.Name);
			if (lchange != null)
			{
				if (destinationdisposition == Changes.Template.Folder)
				{
					// target points to a directory already; so we just copy.
					destinationpath = PathSpecModel.Combine (destination, new string [] { lchange.Name });
					destinationdisposition = GetDestinationDisposition (dfs, destinationpath);
				}
				else
				{
					// target was a file; rename the object in the change-set to match the target.
					Trace (Verbose, "M5120-13: source " + sourcetype.ToString() + " -> " + destinationdisposition.ToString() + " ==> adjust.");
					var newname = destination.Segments.Last ();
					destination = PathSpecModel.GetContainer (destination);
					var newobject = lchange.WithName (newname);
					scset.RemoveElement (lchange);
					scset.AddElement (newobject);
					destinationpath = PathSpecModel.Combine (destination, new string [] { newobject.Name });
					destinationdisposition = GetDestinationDisposition (dfs, destinationpath);
				}
			}
			// Without "-ox", only an existing object at the final path stops the copy. Folder and
			// Create dispositions pass through.
			if (!Overwrite)
			{
				switch (destinationdisposition)
				{
					// destinationpath not able to be overwritten
					case Changes.Template.BlockLocation:
						throw new System.ApplicationException ("E5120-12: destination " + destinationpath.PathString.Quote () + " exists.");

					case Changes.Template.Folder:
						break;
				}
			}

			// prepend the change-set path with the destination containers so that
			// the change-set include the containers on apply.
			if (!destination.IsLocal)
			{
				// Only non-local destinations need the prefix. A local projector is already rooted
				// at the destination, so element paths stay relative to it.
				scset = scset.PrependPath (destination.Segments);
			}

			// The delete targets the source's own segments. When source and destination share the
			// same projector instance, the delete joins the copy's change-set and is written with
			// it. Otherwise it is queued for Execute to write after the copy.
			if (DeleteAfter)
			{
				Changes.Change delchange = null;
				delchange = ChangeSetFactory.Delete (source.Segments);
				if (dfs == sfs)
				{
					// if the destination and source file systems are the same,
					// carry the remove into the destination change-set so that
					// both actions take place at once.
					scset = scset.WithElement (delchange);
					delchange = null;
				}
				else
					_sourcedeletes.Add (new KeyValuePair<IFileSystemProjector, Changes.Change> (sfs, delchange));
			}

			Trace (Verbose, "M4520-17: copy " + (sfs.URI + "/" + sourcepath).Quote() + " -> " + (dfs.URI + "/" + destinationpath.PathString).Quote () + " ...", 
				new object [] { scset.ToDebugString () });

			dcset.WithElements (scset.Elements);
		}
	}
	/// <summary>
	/// RecallIf is always true from the constructor, and Parse offers no switch to change it. Any
	/// option throws, a second path throws, and a missing path is caught only at execution.
	/// </summary>
	[CommandName("delete", "rm", "del")]
	public class DeleteInstruction : InstructionModelAsync
	{
		public PathSpecModel Path { get; set; }
		public bool RecallIf { get; set; }
		public DeleteInstruction()
		{
			RecallIf = true; // -RI flag is set by default
		}
		public static DeleteInstruction Parse (IEnumerable<string> tokens)
		{
			int state = 1;
			DeleteInstruction lsi = new DeleteInstruction ();
			foreach (string t in tokens)
			{
				if (state == 1)
				{
					if (t.StartsWith ("-"))
						switch (t)
						{
							default:
								throw new ArgumentException ("E4520-09: option " + t.Quote () + " was not supported.");
						}
					else
					{
						if (lsi.Path != null)
						{
							throw new ArgumentException ("E5108-03: multiple path not allowed.");
						}
						lsi.Path = new PathSpecModel (t);
					}
				}
			}
			return lsi;
		}
		/// <summary>
		/// Steps run in a fixed order: check the path, find the manifest through the cache, open
		/// the enclosing collection, recall publications if the manifest is published, then either
		/// unmount the collection or delete the single target.
		/// </summary>
		public override async Task ExecuteAsync (IInstructionContext ic)
		{
			bool wasrecalled = false;

      // check request
      Check(Path != null, "E5108-04: path required.");
      Check(!Path.IsLocal, "E5108-07: local delete not supported.");

      // Entities
      var actor = ic.GetSecurity();
			var collections = ic.Collections;

			// find "the" manifest
			var mentry = await collections.ManifestCache.GetEntry (Path.Segments);
			var manifest = mentry.Manifest;
			var issearchresult = mentry.Source is PublicationCacheManifestSource;
			var ispublished = manifest.IsPublished();

			// resolve target collection
			var centry = collections.OpenCollection (Path.Segments, true);
			// The path relative to the collection decides the action. If the collection's
			// presentation path has two segments, the path c/d/f leaves [f] and removes a file,
			// while c/d leaves nothing and unmounts the collection.
			var relpath = Path.Segments.Skip(centry.PresentationPath.Length).ToArray();
			var iscollection = relpath.Length == 0;

			// try to recall if published
			if (ispublished)
			{
				// find all active publications of this target
				var prcol = await DORLERIAPublisher.Query (manifest, actor);
				{
					Trace (true, "M5108-09: DELETE found existing publications:", new object [] { prcol.ToDebugString () });
				}

				// recall all publications
				var tobedetached = prcol.Results;
				if (tobedetached != null && tobedetached.Any())
				{
					// When publications exist and RecallIf is false, the command fails before
					// anything is removed.
					if (!RecallIf)
					{
						throw new InvalidOperationException ("E5108-10: publications exist.");
					}
					else
					{
						prcol = await DORLERIAPublisher.Recall (tobedetached, actor);
						wasrecalled = true;
					}
				}
			}


			// delete collection
			if (iscollection)
			{
				// Unmounting happens without the writability check that file deletion requires.
				await collections.UnMount (centry);
				ic.Print ("E5108-21: collection " + centry.CollectionURI.Quote() + " unmounted.");
				return;
			}

			// delete file
			if (issearchresult)
			{
				// Search results are only dropped from the publication cache, and no file system
				// is touched.
				DORLERIA.Publications.PublicationCache.Discard (Path.Segments);
			}
			else
			{
				Check (centry.IsWritable, "E5108-20: collection is read-only.");
				// A manifest marked published whose query found no publications was never
				// recalled, so it stops here.
				if (!wasrecalled && manifest.IsPublished())
				{
					throw new InvalidOperationException ("E5108-05: publication manifest " + manifest.Template.ToString().Quote() + " exists.");
				}
				Trace (Verbose, "M5108-06: deleting " + Path.FileName.Quote () + " ...");
				// The check above rejects local paths, so this is always the non-local projector.
				var fs = ic.GetProjector (Path.IsLocal);
				fs.Delete (Path.PathString);
			}
		}


	}

	/// <summary>
	/// Lists each container of the block device manager singleton by key, protection flag and
	/// physical path. Parse ignores its tokens.
	/// </summary>
	[CommandName ("device-listing", "devices", "ld")]
	class DeviceListingInstruction : InstructionModel
	{
		public static DeviceListingInstruction Parse (IEnumerable<string> tokens)
		{
			return new DeviceListingInstruction ();
		}
		public override void Execute (IInstructionContext ic)
		{
			var info = SQL2DB.BlockDevices.BlockDeviceManager.Instance.Containers.Select(c => 
				new { c.ContainerKey, c.IsProtected, c.PhysicalPath });

			ic.Print (info.ToDebugString());
		}
	}
	[CommandName ("communication", "comms")]
	class DiagnosticCommunicationInstruction : InstructionModel
	{
		public static DiagnosticCommunicationInstruction Parse (IEnumerable<string> tokens)
		{
			return new DiagnosticCommunicationInstruction ();
		}
		public override void Execute (IInstructionContext ic)
		{
			ic.Print (GetCommunicationMonitorStatusAsText ());
		}
		string GetCommunicationMonitorStatusAsText ()
		{
			// Prints one line per monitored endpoint, with "#" marking failed ones. Protocol,
			// location and actor are padded left-aligned to 5, 50 and 50 characters, followed by
			// the error message if there is one.
			var summary = Communication.Monitoring.CommunicationMonitor.Status
				.Select (s => $"D5115-07: {(s.IsFailed? "#" : " ")}|{s.Protocol,-5}|{s.Location,-50}|{s.Actor,-50}|{s.Error?.Message}");

			return StringExtensions.ToSeparatorList (summary, "\n");
		}
	}

	[CommandName("diagnostic-log", "log")]
	class DiagnosticLogInstruction : InstructionModelAsync
	{
		public static DiagnosticLogInstruction Parse (IEnumerable<string> tokens)
		{
			return new DiagnosticLogInstruction ();
		}
		/// <summary>
		/// Parse accepts any tokens, but running this command always throws NotSupportedException.
		/// </summary>
		public override Task ExecuteAsync (IInstructionContext ic)
		{
			throw new NotSupportedException ();
		}
	}
	[CommandName("statistics", "stats")]
	public class DiagnosticStatisticsInstruction : InstructionModel
	{
		public static DiagnosticStatisticsInstruction Parse (IEnumerable<string> tokens)
		{
			return new DiagnosticStatisticsInstruction ();
		}
		public override void Execute (IInstructionContext ic)
		{
			ic.Print (GetPerformanceCountersAsText());
		}
		string GetPerformanceCountersAsText ()
		{
			// Events are sorted by key. The count is right-aligned in 6 characters, and the
			// average duration in 12 characters with six decimals, so 42 events averaging 0.5
			// print as "    42|    0.500000".
			var r = Common.Statistics.PerformanceMonitor.Instance.GetStatus()
				.OrderBy(s => s.EventKey)
				.Select (e => $"D5043-06: {e.EventKey,-50}|{e.Count,6}|{e.AverageDuration.ToString ("0.000000"),12}");

			return StringExtensions.ToSeparatorList (r, "\n");
		}
	}
	[CommandName ("trace")]
	class DiagnosticTraceInstruction : InstructionModel
	{
		public OrderedSet<string>	FlagsToEnable { get; }
		public OrderedSet<string>	FlagsToDisable { get; }
		/// <summary>
		/// "-c", "--clear" and "--disable" send the flag names after them to the disable list, and
		/// "--enable" sends later names back to the enable list. Other options are ignored without
		/// error. For example, "a -c b --enable c" enables a and c and disables b.
		/// </summary>
		public static DiagnosticTraceInstruction Parse (IEnumerable<string> tokens)
		{
			bool fexclude = false;
			DiagnosticTraceInstruction dtf = new DiagnosticTraceInstruction ();
			foreach (string t in tokens)
			{
				if (t.StartsWith ("-"))
					switch (t)
					{
						case "-c":
						case "--clear":
						case "--disable":		// shut down specified trace options
							fexclude = true;
							break;
						case "--enable":
							fexclude = false;
							break;
					}
				else
				{
					if (fexclude)
					{
						dtf.FlagsToDisable.Add (t);
					}
					else
					{
						dtf.FlagsToEnable.Add (t);
					}
				}
			}
			return dtf;
		}
		public DiagnosticTraceInstruction ()
		{
			FlagsToEnable = new OrderedSet<string> ();
			FlagsToDisable = new OrderedSet<string> ();
		}
		public override void Execute (IInstructionContext ic)
		{
			// Enabling is applied before disabling, so the disable call is the second one made for
			// any flag named in both lists.
			ic.SetTraceFlags (true, FlagsToEnable.ToArray ());
			ic.SetTraceFlags (false, FlagsToDisable.ToArray ());
		}
	}
	[CommandName("directory-create", "mkdir")]
	public class DirectoryCreateInstruction : InstructionModel
	{
		public PathSpecModel Path { get; set; }
		public DirectoryCreateInstruction()
		{
		}
		/// <summary>
		/// Accepts exactly one path. Any option or a second path throws, and a missing path is
		/// rejected only by Execute.
		/// </summary>
		public static DirectoryCreateInstruction Parse (IEnumerable<string> tokens)
		{
			int state = 1;
			DirectoryCreateInstruction dci = new DirectoryCreateInstruction ();
			foreach (string t in tokens)
			{
				if (state == 1)
				{
					if (t.StartsWith ("-"))
						switch (t)
						{
							default:
								throw new ArgumentException ("E4520-09: option " + t.Quote () + " was not supported.");
						}
					else
					{
						if (dci.Path == null)
						{
							dci.Path = new PathSpecModel (t);
						}
						else
						{
							throw new ArgumentException ("E4520-10: path was already specified.");
						}
					}
				}
			}
			return dci;
		}
		public override void Execute (IInstructionContext ic)
		{
			if (Path == null)
			{
				throw new ArgumentException ("E5143-10: missing path argument.");
			}
			var fs = ic.GetProjector (Path.IsLocal);
			fs.CreateDirectory(Path.PathString);
		}
	}
	[CommandName("directory-listing", "ls", "dir")]
	public class DirectoryListingInstruction : InstructionModel
	{
		public List<PathSpecModel> PathList { get; }
		public bool Recurse { get; set; }
		public bool UseChangeSetFormat { get; set; }
		public bool UseXmlFormat { get; set; }
		public DirectoryListingInstruction()
		{
			PathList = new List<PathSpecModel> ();
		}
		public DirectoryListingInstruction WithPath (string path)
		{
			PathList.Add (new PathSpecModel (path));
			return this;
		}
		public DirectoryListingInstruction WithRecurse (bool recurse)
		{
			Recurse = recurse;
			return this;
		}
		/// <summary>
		/// "-l" makes only the next token a local path, and bare tokens are non-local. "-x" and
		/// "-c" pick the output format, and XML takes precedence when both are given.
		/// </summary>
		public static DirectoryListingInstruction Parse (IEnumerable<string> tokens)
		{
			int state = 1;
			DirectoryListingInstruction lsi = new DirectoryListingInstruction ();
			foreach (string t in tokens)
			{
				if (state == 1)
				{
					if (t.StartsWith ("-"))
						switch (t)
						{
							case "-l":
								state = 2;
								break;
							case "-r":
								lsi.Recurse = true;
								break;
							case "-x":
								lsi.UseXmlFormat = true;
								break;
							case "-c":
								lsi.UseChangeSetFormat = true;
								break;
							default:
								throw new ArgumentException ("E4520-07: listing option " + t.Quote () + " was not supported.");
						}
					else
					{
						lsi.PathList.Add (new PathSpecModel (t));
					}
				}
				else if (state == 2)
				{
					lsi.PathList.Add (new PathSpecModel (t, true));
					state = 1;
				}
			}
			return lsi;
		}
		public override void Execute (IInstructionContext ic)
		{
			IFileSystemProjector fs;

			if (!PathList.Any ())
			{
				// With no paths given, one default path is added to PathList itself, so it stays
				// in the list for later runs. An empty path string is listed from the root.
				PathList.Add (new PathSpecModel ());
			}
			foreach (PathSpecModel p in PathList)
			{
				// show the requested path.
				var vpath = p.PathString ?? "";
				var pathtext = PathBuilder.Parse (vpath).ToRootedPath ();
				fs = ic.GetProjector (p.IsLocal);
				ic.Print ("-- listing of " + pathtext.Quote () + ":");
				var info = fs.Stats (vpath);
				if (info != null)
				{
					if (info.Kind.IsContainer())
					{
						var options = new ReadOptions ()
						{
							Path = PathBuilder.Parse (vpath).ToArray ()
						};
						// A non-recursive listing is limited to depth 0. A missing path or a
						// non-container throws and stops the paths that remain.
						if (!Recurse)
							options.MaximumDepth = 0;
						var cset = fs.IO.Read (options);

						if (UseXmlFormat)
						{
							ic.Print(cset.ToXml());
						}
						else if (UseChangeSetFormat)
						{
							ic.Print(cset.ToDebugString());
						}
						else
						{
							ic.PrintChangeSet (cset);
						}
					}
					else
					{
						throw new System.IO.DirectoryNotFoundException ("E4273-22: given path was not a directory.");
					}
				}
				else
				{
					throw new System.IO.DirectoryNotFoundException ("E4273-23: directory " + vpath.Quote () + " was not found.");
				}
			}
		}
	}
	[CommandName("drive-map", "map")]
	public class DriveMapInstruction : InstructionModelAsync
	{
		public Data.DriveMappingParameters Parameters { get; }
		public IAONDriveMapping Result { get; private set; }
		public static DriveMapInstruction Parse (IEnumerable<string> tokens)
		{
			// State 0 reads switches and the collection path, where a later bare token replaces an
			// earlier one. States 1 and 2 take the value after "-d" as the mount point and after
			// "-p" as the provider, then return to state 0.
			int state = 0;
			DriveMapInstruction mi = new DriveMapInstruction ();
			foreach (string t in tokens)
			{
				switch (state)
				{
					case 0:
						if (t.StartsWith ("-"))
						{
							switch (t)
							{
								case "-d":
									state = 1; break;
								case "-p":
									state = 2; break;
								default:
									throw new ArgumentException ("E5264-06: command option " + t.Quote () + " was not supported.");
							}
						}
						else
						{
							mi.Parameters.CollectionPath = t;
						}
						break;
					case 1:
						mi.Parameters.MountPoint = t;
						state = 0;
						break;
					case 2:
						mi.Parameters.Provider = t;
						state = 0;
						break;
				}
			}
			return mi;
		}
		public DriveMapInstruction ()
		{
			Parameters = new Data.DriveMappingParameters ();
		}
		public override async Task ExecuteAsync (IInstructionContext ic)
		{
			// The workspace key is filled in from the context only when the collections object is
			// an IWorkspace and no key was set already.
			if (ic.Collections is IWorkspace ws)
			{
				if (Parameters.WorkspaceKey == null)
				{
					Parameters.WorkspaceKey = ws.WorkspaceKey;
				}
			}
			// The created mapping is kept in Result before it is started, so it stays reachable
			// even if starting fails.
			Result = DORLERIADriveMapper.CreateMapping (Parameters);
			await Result.Start ();
		}
	}
}
