/*
 * Keeps a compact catalog in a file, catalog.bin unless another name is given, inside a directory
 * made from location and label. Only one stream is open at a time. OpenStream sets _openstream,
 * and CloseStream traces a checksum, closes the file and clears the field. The #define DEBUG makes
 * the Debug.Assert checks active in this file.
 */
#define DEBUG
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using Common;
using Security.Diagnostics;

namespace Security.Catalogs
{
	internal class LocalFileCatalog : CompactCatalog
	{
		public const string DefaultFileName = "catalog.bin";

		private readonly string _containerpath;

		private readonly string _filepath;

		private FileStream _openstream;

		protected override bool ShowVerbose => base.ShowVerbose || ClassTrace.IsTraceEnabled(typeof(LocalFileCatalogTraceFlag));

		protected bool ShowFileAccess => ClassTrace.IsTraceEnabled(typeof(LocalFileCatalogOpenCloseTraceFlag));

		public LocalFileCatalog(string location, string label, string filename = null)
		{
			_containerpath = Path.Combine(location, label);
			filename = (filename ?? "catalog.bin");
			// Creates the directory if it is missing, so the constructor can be used on a fresh
			// location.
			Directory.CreateDirectory(_containerpath);
			_filepath = Path.Combine(_containerpath, filename);
			Trace("M3319-17: file " + _filepath.Quote() + " selected.");
		}

		public override string ToString()
		{
			return "LocalFileCatalog(" + _filepath + ")";
		}

		protected override Stream OpenStream(bool writing)
		{
			Debug.Assert(_openstream == null);
			// OpenOrCreate turns a missing file into an empty one. Without writing, the file is
			// opened read-only.
			_openstream = File.Open(_filepath, FileMode.OpenOrCreate, writing ? FileAccess.ReadWrite : FileAccess.Read);
			if (_openstream.Length <= 0)
			{
				Trace(ShowFileAccess, "M3319-08: file " + _filepath.Quote() + " was empty for " + (writing ? "writing" : "reading") + ".");
			}
			else
			{
				MemoryStream memoryStream = new MemoryStream();
				// The copy only feeds the hex dump trace, and both streams are rewound so the
				// caller reads from the start.
				_openstream.CopyTo(memoryStream);
				_openstream.Position = 0L;
				memoryStream.Position = 0L;
				if (ShowFileAccess)
				{
					Trace(ShowFileAccess, "M3319-07: file " + _filepath.Quote() + " opened for " + (writing ? "writing" : "reading") + ".", HexDump.Convert(memoryStream.ToArray()));
				}
			}
			return _openstream;
		}

		protected override void CloseStream()
		{
			Debug.Assert(_openstream != null);
			_openstream.Position = 0L;
			// The SHA-256 hash serves only the trace and is computed over the whole file from
			// position 0.
			byte[] bytes = SHA256.Create().ComputeHash(_openstream);
			Trace(ShowFileAccess, "M3319-09: file " + _filepath.Quote() + " closed (" + _openstream.Length + " bytes) checksum " + DigestFormatter.To20String(bytes) + ".");
			_openstream.Close();
			// Clearing the field lets the next OpenStream pass its assertion.
			_openstream = null;
		}
	}
}
