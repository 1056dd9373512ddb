/*
 * Keeps key records for one label in a SQL database and reaches them only through stored
 * procedures. Read loads every row for the label and also copies the stored bytes into the
 * _pending map. Update and Delete only mark entries in _pending, and nothing is sent to the
 * database until Commit. Commit runs KEYSTORE_WRITE or KEYSTORE_DELETE for each marked entry,
 * checks the returned counts, and then marks the entries as loaded. Each access to _pending
 * happens under _syncroot.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Security.Interfaces;
using Security.Interfaces.Catalogs;
using Common;
using Common.Data;
using Serialization.BER;
using Security.Diagnostics;
using Security.Exceptions;
using Security.Serialization;

namespace Security.Catalogs
{
	internal class SqlDatabaseCatalog : DatabaseCatalog
	{
		/// <summary>
		/// LoadedKeyState means the entry matches what was read or committed. The ModifiedKeyState
		/// subtypes mark entries that Commit must write or delete.
		/// </summary>
		private abstract class KeyState
		{
		}

		private abstract class ModifiedKeyState : KeyState
		{
		}

		private class LoadedKeyState : KeyState
		{
		}

		private class UpdateKeyState : ModifiedKeyState
		{
		}

		private class DeleteKeyState : ModifiedKeyState
		{
		}

		private class KeyEntry
		{
			public readonly byte[] KeyID;

			public KeyState State;

			public KeyDisposition Disposition;

			public byte[] Data;

			public KeyEntry(byte[] id)
			{
				KeyID = id;
			}
		}

		/// <summary>
		/// The values are combined with |, so a record with both a private key and a certificate
		/// gets 1 | 2 = 3, which is sent as the int Disposition parameter.
		/// </summary>
		private enum KeyDisposition
		{
			None,
			HasPrivateKey,
			HasCertificate
		}

		private readonly IDbConnectionFactory _factory;

		private readonly string _cs;

		private readonly string _label;

		private bool _initialized;

		private readonly object _syncroot = new object();

		/// <summary>
		/// The map is keyed by key ID content through ByteArrayComparer, so two arrays holding the
		/// same bytes reach the same entry.
		/// </summary>
		private readonly SortedList<byte[], KeyEntry> _pending = new SortedList<byte[], KeyEntry>(new ByteArrayComparer());

		/// <summary>
		/// With this constructor _factory stays null, so GetConnection opens a new SqlConnection
		/// from the string.
		/// </summary>
		public SqlDatabaseCatalog(string cs, string label)
		{
			_cs = cs;
			_label = label;
		}

		public SqlDatabaseCatalog(IDbConnectionFactory factory, string label)
		{
			_factory = factory;
			_label = label;
		}

		public override IEnumerable<CatalogKeyRecord> Read()
		{
			Initialize();
			List<CatalogKeyRecord> list = new List<CatalogKeyRecord>();
			using (DbCommandContext dbCommandContext = new DbCommandContext(GetConnection(), disposeconnection: true))
			{
				try
				{
					dbCommandContext.PrepareProcedure("KEYSTORE_READ");
					dbCommandContext.AddParameter("Label", _label);
					using IDataReader dataReader = dbCommandContext.Command.ExecuteReader();
					while (dataReader.Read())
					{
						// Column 0 holds the key ID as Base32 text and column 1 holds the
						// serialized record.
						byte[] bytes = Base32Encoding.GetBytes(dataReader.GetString(0));
						byte[] data = dataReader.ReadBinary(1);
						lock (_syncroot)
						{
							KeyEntry pending = MakeEntry(bytes);
							// An entry with an uncommitted Update or Delete keeps its local data,
							// so a Read does not undo pending changes.
							if (!(pending.State is ModifiedKeyState))
							{
								pending.State = new LoadedKeyState();
								pending.Data = data;
							}
						}
						// The returned record is parsed from the database bytes in a separate
						// entry, so pending local changes do not appear in Read's result.
						KeyEntry keyEntry = new KeyEntry(bytes) { Data = data };
						try
						{
							list.Add(ParseRecord(keyEntry));
						}
						catch (Exception ex)
						{
							Log.Warning("W2060-14: failed to extract key record: {0}", ex.Message);
							throw new ApplicationException("E2060-14: key store content error.", ex);
						}
					}
				}
				catch (Exception innerException)
				{
					// Any failure in the loop, including the content error thrown above, is
					// wrapped again under this message.
					throw new ApplicationException("E2060-15: procedure KEYSTORE_READ unsuccessful.", innerException);
				}
			}
			return list;
		}

		public override void Update(CatalogKeyRecord record)
		{
			lock (_syncroot)
			{
				KeyEntry keyEntry = MakeEntry(record.KeyID);
				BERWriter bERWriter = new BERWriter();
				new CatalogRecordSerializer().Serialize(record, bERWriter);
				byte[] outerBytes = bERWriter.DocumentNode.GetOuterBytes();
				keyEntry.Disposition = GetCatalogRecordDisposition(record);
				// The entry is marked for writing only when its bytes change. Updating with a
				// record identical to the one Read loaded leaves it Loaded, and Commit skips it.
				// Disposition is refreshed either way.
				if (!new ByteArrayComparer().Equals(outerBytes, keyEntry.Data))
				{
					keyEntry.Data = outerBytes;
					keyEntry.State = new UpdateKeyState();
				}
			}
		}

		public override void Delete(byte[] keyid)
		{
			lock (_syncroot)
			{
				KeyEntry keyEntry = MakeEntry(keyid);
				// Deletion is marked even for a key that was never read, and Commit then still
				// calls KEYSTORE_DELETE for it.
				keyEntry.State = new DeleteKeyState();
				keyEntry.Disposition = KeyDisposition.None;
				keyEntry.Data = null;
			}
		}

		public override void Commit()
		{
			// num sums the values returned by the procedures and num2 counts the procedures run;
			// the two must end up equal.
			int num = 0;
			int num2 = 0;
			// Collects the entries that were written. Their states are reset only after the count
			// check passes, so a failed Commit leaves every entry still marked.
			List<KeyEntry> list = new List<KeyEntry>();
			lock (_syncroot)
			{
				// The lock is held across all database calls, so Read, Update and Delete wait
				// until the commit finishes.
				using (DbCommandContext dbCommandContext = new DbCommandContext(GetConnection(), disposeconnection: true))
				{
					foreach (KeyValuePair<byte[], KeyEntry> item in _pending.Where((KeyValuePair<byte[], KeyEntry> e) => e.Value.State is ModifiedKeyState))
					{
						string text = item.Key.ToBase32();
						KeyEntry value = item.Value;
						KeyState state = item.Value.State;
						if (state is UpdateKeyState)
						{
							dbCommandContext.PrepareProcedure("KEYSTORE_WRITE");
							dbCommandContext.AddParameter("Label", _label);
							dbCommandContext.AddParameter("KeyID", text);
							dbCommandContext.AddParameter("Disposition", (int)value.Disposition);
							dbCommandContext.AddParameter("Data", value.Data);
						}
						else if (state is DeleteKeyState)
						{
							dbCommandContext.PrepareProcedure("KEYSTORE_DELETE");
							dbCommandContext.AddParameter("Label", _label);
							dbCommandContext.AddParameter("KeyID", text);
						}
						else
						{
							continue;
						}
						int num3;
						try
						{
							Trace(ShowSQL, "M4084-06: procedure " + dbCommandContext.Command.CommandText + " (" + DigestFormatter.To20String(item.Key) + "):", dbCommandContext.ToDebugString());
							num3 = (int)dbCommandContext.Command.ExecuteScalar();
						}
						catch (Exception innerException)
						{
							throw new KeyStoreWritingException("E2060-19: procedure " + dbCommandContext.Command.CommandText + " failed.", innerException);
						}
						num += num3;
						num2++;
						list.Add(item.Value);
					}
					// For example, three modified entries returning 1, 1 and 0 give 2 against 3
					// and throw. The reset loop below is not reached, so all three stay modified
					// and are written again by the next Commit.
					if (num != num2)
					{
						throw new KeyStoreWritingException("E2242-06: key store writing error; failed to save modifications (" + num + ", " + num2 + ").");
					}
				}
				foreach (KeyEntry item2 in list)
				{
					item2.State = new LoadedKeyState();
				}
			}
		}

		private void Initialize()
		{
			if (!_initialized)
			{
				_initialized = true;
			}
		}

		private CatalogKeyRecord ParseRecord(KeyEntry entry)
		{
			BERReader bERReader = new BERReader(entry.Data);
			bERReader.ReadStartSequence();
			CatalogKeyRecord result = new CatalogRecordSerializer().Deserialize(bERReader);
			// The key ID from the row must equal the one inside the serialized record, otherwise
			// the row is rejected.
			if (!new ByteArrayComparer().Equals(entry.KeyID, result.KeyID))
			{
				throw new Exception("keyid mismatch in [SqlDatabaseCatalog].");
			}
			return result;
		}

		private KeyDisposition GetCatalogRecordDisposition(CatalogKeyRecord record)
		{
			KeyDisposition keyDisposition = KeyDisposition.None;
			if (record.PrivateKey != null)
			{
				keyDisposition |= KeyDisposition.HasPrivateKey;
			}
			if (record.Attributes.Any((CatalogAttribute a) => a.Kind == CatalogAttributeKind.Certificate))
			{
				keyDisposition |= KeyDisposition.HasCertificate;
			}
			return keyDisposition;
		}

		/// <summary>
		/// Creates the entry the first time a key ID is seen, and the entry then stays in _pending.
		/// </summary>
		private KeyEntry MakeEntry(byte[] keyid)
		{
			if (!_pending.TryGetValue(keyid, out KeyEntry value))
			{
				_pending.Add(keyid, value = new KeyEntry(keyid));
			}
			return value;
		}

		/// <summary>
		/// Takes the connection from the factory when one was given; otherwise it opens a new one
		/// from the connection string.
		/// </summary>
		private IDbConnection GetConnection()
		{
			Initialize();
			IDbConnection dbConnection;
			if (_factory != null)
			{
				dbConnection = _factory.GetConnection();
			}
			else
			{
				dbConnection = new SqlConnection(_cs);
				dbConnection.Open();
			}
			return dbConnection;
		}

		private IDbCommand CreateProcedureCall(IDbConnection c, string procname)
		{
			return PrepareCommand(c.CreateCommand(), procname);
		}

		private IDbCommand PrepareCommand(IDbCommand cmd, string procname, IDbTransaction t = null)
		{
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.CommandText = procname;
			cmd.Transaction = t;
			cmd.Parameters.Clear();
			cmd.AddParameter("@Label", _label);
			Trace("procedure " + procname + " prepared ...");
			return cmd;
		}
	}
}
