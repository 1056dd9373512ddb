/*
 * Holds the attachment records of one participant under the index it was created with. The
 * participant object is built on first use by resolving that index through the anchor context.
 * Records are deduplicated by content key, and the Keep flag set by ParticipantCollection decides
 * which records are discardable.
 */
using QUASADEX.Anchors.Abstract;
using QUASADEX.Interfaces;
using Common;
using Cube;
using Cube.Interface;
using Security;
using Security.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QUASADEX.Anchors.Attachments
{
	internal class ParticipantEntry : IAnchorSecurityEntry
	{
		private readonly Lazy<AnchorSecurityParticipant> _participant;
		private readonly List<AttachmentRecord> _records;
		private readonly HashSet<Byte[]> _contentkeys;

		internal Boolean Keep;

		private IAnchorSecurityContext Context { get; }

		public IEnumerable<AttachmentRecord> Records { get => _records; }
		/// <summary>
		/// When Keep is false every record is discardable; when true all but the last added are, so
		/// three records with Keep true leave only the third.
		/// </summary>
		public IEnumerable<AttachmentRecord> DiscardableRecords { get => Records.Where(r => !Keep || (object)r != LastRecord); }
		/// <summary>
		/// Throws if no record has been added yet.
		/// </summary>
		public AttachmentRecord LastRecord { get => Records.Last(); }
		public String Index { get; }
		public AnchorSecurityParticipant Participant { get => _participant.Value; }

		public ParticipantEntry(IAnchorSecurityContext context, String index)
		{
			Context = context;
			Index = index;
			_records = new List<AttachmentRecord>();
			_participant = new Lazy<AnchorSecurityParticipant>(ValidateParticipant);
			_contentkeys = new HashSet<Byte[]>(new ByteArrayComparer());
		}

		public Boolean AddRecord(AttachmentRecord record)
		{
			Boolean result;

			// Returns false and skips a record whose content key was already added.
			if (result = _contentkeys.Add(record.ContentKey))
			{
				_records.Add(record);
			}

			return result;
		}

		private AnchorSecurityParticipant ValidateParticipant()
		{
			return new AnchorSecurityParticipant(Context.ResolveIdentity(Index), this);
		}
	}
}
