/*
 * Keeps a key catalog in a SQL database through stored procedures scoped by a label. Read calls
 * KEYSTORE_READ, decodes each row's Base32 key id and BER data into a record, and remembers the
 * stored bytes per key in a pending list. Update and Delete only mark entries in that list under a
 * lock; Update skips the mark when the new BER encoding equals the remembered bytes. Commit runs
 * KEYSTORE_WRITE or KEYSTORE_DELETE for each marked entry and, when the returned counts add up to
 * the number of calls, returns them all to the loaded state.
 */
using Common;
using Common.Data;
using Security.Exceptions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Security.Catalogs
{
    internal class SqlDatabaseCatalog : DatabaseCatalog
    {
        /// <summary>
        /// Each constructor sets one of _factory and _cs; GetConnection uses the factory when
        /// present, otherwise opens a new connection from the string.
        /// </summary>
        private readonly IDbConnectionFactory _factory;
        private readonly string _cs;
        private readonly string _label;
        private bool _initialized = false;
        private readonly object _syncroot = new object();
        /// <summary>
        /// Per-key local view: loaded bytes, or a pending update or delete. ByteArrayComparer is
        /// needed because byte arrays have no default ordering.
        /// </summary>
        private readonly SortedList<byte[], KeyEntry> _pending = new SortedList<byte[], KeyEntry>(new ByteArrayComparer());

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

        public override IEnumerable<Interfaces.Catalogs.CatalogKeyRecord> Read()
        {
            Initialize();

            var result = new List<Interfaces.Catalogs.CatalogKeyRecord>();

            using (var cmd = new DbCommandContext(GetConnection(), true))
            {
                try
                {
                    cmd.PrepareProcedure("KEYSTORE_READ");
                    cmd.AddParameter("Label", _label);

                    using (var reader = cmd.Command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var keyid = Base32Encoding.GetBytes(reader.GetString(0));
                            var data = reader.ReadBinary(1, false);
                            // A row does not overwrite an entry with an unsent update or delete;
                            // the returned record is still built from the row, so Read shows
                            // database content, not pending changes.
                            lock (_syncroot)
                            {
                                var pending = MakeEntry(keyid);
                                if (!(pending.State is ModifiedKeyState))
                                {
                                    pending.State = new LoadedKeyState();
                                    pending.Data = data;
                                }
                            }
                            var entry = new KeyEntry(keyid) { Data = data };

                            try
                            {
                                // A parse failure becomes E2060-14, and the outer catch wraps that
                                // again, so callers see E2060-15 with E2060-14 inside.
                                result.Add(ParseRecord(entry));
                            } catch (Exception ex) {
                                Log.Warning("W2060-14: failed to extract key record: {0}", ex.Message);
                                throw new ApplicationException("E2060-14: key store content error.", ex);
                            }
                        }
                    }
                } catch (Exception ex) {
                    throw new ApplicationException("E2060-15: procedure KEYSTORE_READ unsuccessful.", ex);
                }
            }

            return result;
        }

        public override void Update(Interfaces.Catalogs.CatalogKeyRecord record)
        {
            // Compares the new BER bytes with those last loaded or written for the key; matching
            // bytes leave the entry's state as it was, so an unchanged record causes no write at
            // commit, though its disposition is still refreshed.
            lock (_syncroot)
            {
                var entry = MakeEntry(record.KeyID);
                global::Serialization.BER.BERWriter w = new global::Serialization.BER.BERWriter();
                new Security.Serialization.CatalogRecordSerializer().Serialize(record, w, null);
                var data = w.DocumentNode.GetOuterBytes();

                entry.Disposition = GetCatalogRecordDisposition(record);

                bool same = new ByteArrayComparer().Equals(data, entry.Data);
                if (!same)
                {
                    entry.Data = data;
                    entry.State = new UpdateKeyState();
                }
            }
        }

        public override void Delete(byte[] keyid)
        {
            // An entry is created even for a key never loaded, so deleting an unknown key still
            // calls KEYSTORE_DELETE at commit.
            lock (_syncroot)
            {
                var entry = MakeEntry(keyid);
                entry.State = new DeleteKeyState();
                entry.Disposition = KeyDisposition.None;
                entry.Data = null;
            }
        }

        public override void Commit()
        {
            var success = 0;
            var total = 0;

            var saved = new List<KeyEntry>();

            // The lock is held across every database call, so Update and Delete wait until the
            // commit ends.
            lock (_syncroot)
            {
                using (var cmd = new DbCommandContext(GetConnection(), true))
                {
                    foreach (var kvp in _pending.Where(e => e.Value.State is ModifiedKeyState))
                    {
                        var keyid = kvp.Key.ToBase32();
                        var entry = kvp.Value;
                        var s = kvp.Value.State;

                        if (s is UpdateKeyState)
                        {
                            cmd.PrepareProcedure("KEYSTORE_WRITE");
                            cmd.AddParameter("Label", _label);
                            cmd.AddParameter("KeyID", keyid);
                            cmd.AddParameter("Disposition", (int) entry.Disposition);
                            cmd.AddParameter("Data", entry.Data);
                        }
                        else if (s is DeleteKeyState)
                        {
                            cmd.PrepareProcedure("KEYSTORE_DELETE");
                            cmd.AddParameter("Label", _label);
                            cmd.AddParameter("KeyID", keyid);
                        }
                        else
                        {
                            continue;
                        }

                        int n = 0;

                        try
                        {
                            Trace(ShowSQL, "M4084-06: procedure " + cmd.Command.CommandText + " (" + DigestFormatter.To20String(kvp.Key) + "):", cmd.ToDebugString());
                            // The scalar is unboxed to int; a null or non-int result fails here
                            // and is reported as E2060-19. When a call throws, entries already
                            // sent in this commit keep their modified state.
                            n = (int) cmd.Command.ExecuteScalar();
                        }
                        catch (Exception ex)
                        {
                            throw new KeyStoreWritingException("E2060-19: procedure " + cmd.Command.CommandText + " failed.", ex);
                        }

                        success += n;
                        total += 1;
                        saved.Add(kvp.Value);
                    }

                    // Example: three entries return 1, 1 and 0, so success is 2 and total 3;
                    // nothing is reset, all three stay modified for the next Commit, and the
                    // exception reports (2, 3).
                    if (success == total)
                    {
                        foreach (var e in saved)
                        {
                            e.State = new LoadedKeyState();
                        }
                    }
                    else
                    {
                        throw new KeyStoreWritingException("E2242-06: key store writing error; failed to save modifications (" + success.ToString() + ", " + total.ToString() + ").", null);
                    }
                }
            }
        }

        /// <summary>
        /// Only sets the flag on the first call; it does no other work.
        /// </summary>
        private void Initialize()
        {
            if (!_initialized)
            {
                _initialized = true;
            }
        }

        /// <summary>
        /// Data must start with a BER sequence, and the decoded KeyID must equal the row's key id,
        /// otherwise an exception is thrown.
        /// </summary>
        private Interfaces.Catalogs.CatalogKeyRecord ParseRecord(KeyEntry entry)
        {
            var r = new global::Serialization.BER.BERReader(entry.Data);
            r.ReadStartSequence();
            Interfaces.Catalogs.CatalogKeyRecord c = new Security.Serialization.CatalogRecordSerializer().Deserialize(r);
            if (!new ByteArrayComparer().Equals(entry.KeyID, c.KeyID))
            {
                throw new Exception("keyid mismatch in [SqlDatabaseCatalog].");
            }
            return c;
        }

        /// <summary>
        /// Bit flags sent as an int; a record with a private key and an X.509 certificate attribute
        /// gives 1 | 2 = 3.
        /// </summary>
        private enum KeyDisposition
        {
            None = 0,
            HasPrivateKey = 1,
            HasCertificate = 2,
        }

        private KeyDisposition GetCatalogRecordDisposition(Interfaces.Catalogs.CatalogKeyRecord record)
        {
            var k = KeyDisposition.None;

            if (record.PrivateKey != null)
            {
                k |= KeyDisposition.HasPrivateKey;
            }

            if (record.Attributes.Any(a => a.Kind == Security.Interfaces.Catalogs.CatalogAttributeKind.X509Certificate))
            {
                k |= KeyDisposition.HasCertificate;
            }

            return k;
        }

        /// <summary>
        /// Commit sends only entries whose state derives from ModifiedKeyState; a fresh entry has a
        /// null state and is skipped.
        /// </summary>
        private abstract class KeyState
        {
            protected KeyState()
            {
            }
        }

        private abstract class ModifiedKeyState : KeyState
        {
            protected ModifiedKeyState()
                : base()
            {
            }
        }

        private class LoadedKeyState : KeyState
        {
            public LoadedKeyState()
            {
            }
        }

        private class UpdateKeyState : ModifiedKeyState
        {
            public UpdateKeyState()
            {
            }
        }

        private class DeleteKeyState : ModifiedKeyState
        {
            public DeleteKeyState()
            {
            }
        }

        /// <summary>
        /// Returns the existing entry or adds an empty one with null State and Data.
        /// </summary>
        private KeyEntry MakeEntry(byte[] keyid)
        {
            KeyEntry e;

            if (!_pending.TryGetValue(keyid, out e))
            {
                _pending.Add(keyid, e = new KeyEntry(keyid));
            }

            return e;
        }

        private class KeyEntry
        {
            public readonly byte[] KeyID;
            public KeyState State;
            public KeyDisposition Disposition;
            public byte[] Data;

            public KeyEntry(byte[] id)
            {
                this.KeyID = id;
            }
        }

        /// <summary>
        /// A factory connection is used as returned; a connection built from the string is opened
        /// here.
        /// </summary>
        IDbConnection GetConnection()
        {
            Initialize();

            IDbConnection c;

            if (_factory != null)
            {
                c = _factory.GetConnection();
            }
            else
            {
                c = new SqlConnection(_cs);
                c.Open();
            }

            return c;
        }

        IDbCommand CreateProcedureCall(IDbConnection c, string procname)
        {
            return PrepareCommand(c.CreateCommand(), procname);
        }

        IDbCommand PrepareCommand(IDbCommand cmd, string procname, IDbTransaction t = null)
        {
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandText = procname;
            cmd.Transaction = t;
            cmd.Parameters.Clear();
            Common.Data.IDbCommandExtensions.AddParameter(cmd, "@Label", _label);
            Trace("procedure " + procname + " prepared ...");

            return cmd;
        }
    } // SqlDatabaseCatalog
}
