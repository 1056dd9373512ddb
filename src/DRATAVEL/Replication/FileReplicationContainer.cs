/*
 * File-backed replication container that serves as a target through Write or as a source through
 * Read, delegating to a CUBE4711BackupFile opened at the URI's local path. Each constructor sets
 * only one of the two content delegates, leaving the other null.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace DRATAVEL.Replication
{
	namespace Targets
	{
		public class FileReplicationContainer : IReplicationTarget, IReplicationSource
		{
			public Func<byte[], Task<Stream>> ContentSource { get; }
			public Func<Stream, Task<byte[]>> ContentDestination { get; }

			public string LocalPath { get; }
			public bool IncludeContent => true;

			public FileReplicationContainer(Uri uri, Func<byte[], Task<Stream>> contentsource)
			{
				LocalPath = uri.LocalPath;
				ContentSource = contentsource;
			}

			public FileReplicationContainer(Uri uri, Func<Stream, Task<byte[]>> contentdestination)
			{
				LocalPath = uri.LocalPath;
				ContentDestination = contentdestination;
			}

			/// <summary>
			/// Opens a new backup file on each call and disposes it afterwards; content is always
			/// included and is drawn through ContentSource.
			/// </summary>
			public async Task Write(ReplicationReadResult repldata)
			{
				using (var csf = new CUBE4711BackupFile())
				{
					csf.ContentSource = ContentSource;
					csf.IncludeContent = IncludeContent;
					await csf.Open(LocalPath);
					await csf.Write(repldata);
				}
			}

			public async Task<ReplicationWriteParameters> Read()
			{
				ReplicationWriteParameters R;

				using (var csf = new CUBE4711BackupFile())
				{
					await csf.Open(LocalPath);
					R = await csf.GetRecords(null);
				}

				return R;
			}
		}
	}
}
