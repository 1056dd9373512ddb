using System;
using System.Collections.Generic;
using System.IO;
using Serialization.BER;
using Common;
using Security.Diagnostics;
using Security.Exceptions;
using Security.Extensions;
using Security.Interfaces;
using Security.Interfaces.Catalogs;
using Security.Serialization;
using Security.Catalogs.Implementation.Compact;

namespace Security.Catalogs
{
	/// <summary>
	/// Stores catalog records as a BER sequence in a stream and can wrap the whole stream in outer
	/// protection. Entries tagged as protected are decrypted with the inner protection while
	/// loading. The public operations do no work directly: each builds an event, passes it to
	/// QueueEvent and calls WaitAndValidate on the result. The base class invokes LoadProtected and
	/// SaveProtected with the stream, and both work on the _records map kept sorted by key bytes.
	/// </summary>
	internal abstract class CompactCatalog: CompactCatalog0Z, ICatalogProtection, ICatalog
	{
		private ISecurityStreamProtection _outerprotection;
		private ISecurityStreamProtection _innerprotection;

		protected CompactCatalog()
		{
			_records = new SortedList<byte[], CatalogKeyRecord>(new ByteArrayComparer());
		}

		public override IEnumerable<CatalogKeyRecord> Read()
		{
			ReadEvent readEvent = new ReadEvent();
			// Results is read only after WaitAndValidate returns, so the handler must have filled
			// it by then.
			QueueEvent(readEvent).WaitAndValidate();
			return readEvent.Results;
		}

		public override void Update(CatalogKeyRecord record)
		{
			UpdateEvent qevent = new UpdateEvent(record);
			QueueEvent(qevent).WaitAndValidate();
		}

		public override void Delete(byte[] keyid)
		{
			DeleteEvent qevent = new DeleteEvent(keyid);
			QueueEvent(qevent).WaitAndValidate();
		}

		public override void Commit()
		{
			CommitEvent qevent = new CommitEvent();
			QueueEvent(qevent).WaitAndValidate();
		}

		private Stream UnProtect(Stream stream)
		{
			if (_outerprotection == null)
			{
				return stream;
			}
			// A zero-length stream, such as a newly created file, is passed through because there
			// is nothing to unprotect.
			if (stream.Length > 0)
			{
				return _outerprotection.UnProtect(stream);
			}
			return stream;
		}

		private Stream Protect(Stream stream)
		{
			if (_outerprotection == null)
			{
				return stream;
			}
			return _outerprotection.Protect(stream);
		}

		public void SetProtection(ISecurityStreamProtection outer, ISecurityStreamProtection inner)
		{
			_outerprotection = outer;
			_innerprotection = inner;
		}

		/// <summary>
		/// Unprotect failures and parse failures get separate log codes. In both cases the state
		/// becomes CatalogFailed with the exception, and throw; rethrows it with its original
		/// stack.
		/// </summary>
		protected override void LoadProtected(Stream stream)
		{
			Trace("M3506-07: loading stream [" + stream + "] ...");
			Stream stream2;
			try
			{
				stream2 = UnProtect(stream);
			}
			catch (Exception ex)
			{
				Log.CreateWarning().WithEventCode(this, nameof(LoadProtected)).WithHeader("E3506-06: security catalog failed to unprotect key store stream:\n{0}", ex.ToSummaryString())
					.WithExceptionData(ex)
					.Submit();
				SetState(new CatalogFailed(ex));
				throw;
			}
			try
			{
				LoadPlain(stream2);
			}
			catch (Exception ex2)
			{
				Log.CreateWarning().WithEventCode(this, nameof(LoadProtected)).WithHeader("E3506-07: failed to parse key store stream:\n{0}", ex2.ToSummaryString())
					.WithExceptionData(ex2)
					.Submit();
				SetState(new CatalogFailed(ex2));
				throw;
			}
		}

		protected void LoadPlain(Stream stream)
		{
			int count = _records.Count;
			Trace("M3319-11: loading " + (stream.Length - stream.Position) + " bytes ...");
			// A stream that is empty or already at its end loads nothing, and the trace then
			// reports 0 records.
			if (stream.Position < stream.Length)
			{
				BERReader bERReader = new BERReader(stream);
				bERReader.ReadStartSequence();
				while (!bERReader.Read().IsEndTag)
				{
					Tag tag = bERReader.Node.Tag;
					// Context tag 1, constructed, is a plain record. Context tag 2, primitive, is
					// a protected blob whose value is decrypted. Any other tag stops the load with
					// a format error.
					if (tag == PlainEntryTag)
					{
						LoadPlainRecord(bERReader);
					}
					else if (tag == ProtectedEntryTag)
					{
						LoadProtectedRecord(bERReader.Node.Value);
					}
					else
					{
						throw new KeyStoreFormatException("E3319-14: unhandled tag in catalog data.");
					}
				}
			}
			Trace("M3319-15: loaded " + (_records.Count - count) + " record(s).");
		}

		private void LoadProtectedRecord(byte[] p)
		{
			// A protected entry cannot be read without inner protection, so loading fails instead
			// of skipping the entry.
			if (_innerprotection == null)
			{
				throw new InvalidOperationException("E3319-16: inner security is not set, unable to decrypt protected content.");
			}
			Stream stream = _innerprotection.UnProtect(new MemoryStream(p));
			BERReader bERReader = new BERReader(stream);
			bERReader.ReadStartSequence();
			while (!bERReader.Read().IsEndTag)
			{
				Tag tag = bERReader.Node.Tag;
				// Inside a protected blob, tags other than the plain entry tag are passed over
				// without error.
				if (tag == PlainEntryTag)
				{
					LoadPlainRecord(bERReader);
				}
			}
		}

		private void LoadPlainRecord(BERReader reader)
		{
			CatalogKeyRecord record = new CatalogRecordSerializer().Deserialize(reader);
			// The first record seen for a key ID wins. A later duplicate, or a record already
			// present before loading, is ignored.
			if (!_records.TryGetValue(record.KeyID, out CatalogKeyRecord _))
			{
				_records.Add(record.KeyID, record);
			}
		}

		protected override void SaveProtected(Stream destination)
		{
			Trace("M3506-08: saving to [" + destination + "] ...");
			Stream stream = SavePlain();
			Stream stream2 = Protect(stream);
			// Writing starts at position 0, and the length is then cut to what was written. For
			// example, an old 500-byte file saved with 300 new bytes becomes 300 bytes, with no
			// old tail left behind.
			destination.Position = 0L;
			stream2.CopyTo(destination);
			destination.SetLength(destination.Position);
		}

		private Stream SavePlain()
		{
			BERWriter bERWriter = new BERWriter();
			CatalogRecordSerializer catalogRecordSerializer = new CatalogRecordSerializer();
			bERWriter.WriteStartSequence();
			// Every record is written with the plain entry tag, so only the outer protection
			// applies on save.
			foreach (CatalogKeyRecord value in _records.Values)
			{
				catalogRecordSerializer.Serialize(value, bERWriter, PlainEntryTag);
			}
			bERWriter.WriteEndElement();
			Trace("M3319-19: persisted " + _records.Count + " record(s) ...");
			return new MemoryStream(bERWriter.DocumentNode.GetOuterBytes());
		}

		private static readonly Tag PlainEntryTag = new Tag(TagClass.Context, constructed: true, 1);

		private static readonly Tag ProtectedEntryTag = new Tag(TagClass.Context, constructed: false, 2);
	}
}
