/*
 * Keeps one row per message channel, keyed by anchor key, and converts between rows and
 * MessageChannelBinding. AddChannel inserts a new channel, or merges a binding into its existing
 * row, and reports whether anything changed. GetBinding reads a row back and splits the stored
 * repository list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DORLERIA.Messages.Abstract;
using DORLERIA.Publications.Data;
using Common;

namespace DORLERIA.Messages.Tables
{
	public class ChannelTable : MdsDataTable
	{
		public ChannelTable()
			: base("Channels")
		{
			DataColumn pkey = Columns.Add("AnchorKey", typeof (byte[]));
			pkey.AllowDBNull = false;

			DataColumn c2 = Columns.Add("LastAttachment", typeof (DateTime));
			c2.DateTimeMode = DataSetDateTime.Utc;

			Columns.Add("SignerUserName", typeof(string));
            Columns.Add("AnchorKind", typeof(string));
            Columns.Add("QueueIdentifier", typeof(string));
            Columns.Add("Repositories", typeof(string));

            PrimaryKey = new DataColumn[] { pkey };
		}

        /// <summary>
        /// Returns true for a new row, or when the signer, a later attachment time or the
        /// repository text differs; AnchorKind and QueueIdentifier are written only on insert and
        /// never updated here.
        /// </summary>
        public bool AddChannel(MessageChannelBinding binding)
        {
            var changed = false;
            var ankey = binding.AnchorKey;
            var existing = this.Rows.Find(ankey);

            if (null != existing)
            {
                changed = false;
                existing.BeginEdit();

                if ((existing["SignerUserName"] as string) != binding.OwnerName)
                {
                    existing["SignerUserName"] = binding.OwnerName;
                    changed = true;
                }

                // Attachment time only moves forward: with 10:00 stored, a binding at 09:00 leaves
                // it unchanged. An empty cell counts as DateTime.MinValue, so any real time
                // replaces it.
                var attach = existing["LastAttachment"] as DateTime? ?? default(DateTime);
                if (attach < binding.LastAttachment)
                {
                    existing["LastAttachment"] = binding.LastAttachment;
                    changed = true;
                }

                // The repository list is stored as one ';'-joined string and compared as text
                // against the current cell.
                var ulrlist = binding.Repositories?.ToSeparatorList(";");
                if ((existing["Repositories"] as string) != ulrlist)
                {
                    existing["Repositories"] = ulrlist;
                    changed = true;
                }

                existing.EndEdit();
            }
            else
            {
                var newrow = NewRow();
                newrow.BeginEdit();

                newrow["AnchorKey"] = ankey;
                newrow["SignerUserName"] = binding.OwnerName;
                newrow["AnchorKind"] = binding.AnchorKind;
                newrow["QueueIdentifier"] = binding.QueueIdentifier;
                newrow["LastAttachment"] = binding.LastAttachment;
                newrow["Repositories"] = binding.Repositories?.ToSeparatorList(";");

                newrow.EndEdit();
                Rows.Add(newrow);
                changed = true;
            }

            return changed;
        }

		/// <summary>
		/// Overwrites unconditionally, unlike AddChannel, and does nothing when the anchor key is
		/// not present.
		/// </summary>
		public void SetChannelLastAttachment(byte[] anchorkey, DateTime argument)
		{
			var existing = this.Rows.Find(anchorkey);

			if (null != existing)
			{
				existing["LastAttachment"] = argument;
			}
		}

        /// <summary>
        /// Returns null when no row has this anchor key.
        /// </summary>
        public MessageChannelBinding GetBinding(byte[] anchorkey)
        {
            MessageChannelBinding mcb = null;
            var row = Rows.Find(anchorkey);

			if (null != row)
			{
                mcb = GetBinding(row);
			}

            return mcb;
        }

        public MessageChannelBinding GetBinding(DataRow existing)
        {
            var mcb = new MessageChannelBinding();

            mcb.AnchorKey = existing["AnchorKey"] as byte[];
            mcb.OwnerName = existing["SignerUserName"] as string;
            mcb.QueueIdentifier = existing["QueueIdentifier"] as string;
            // ReadDateTime turns years before 1600 into default(DateTime).
            mcb.LastAttachment = ReadDateTime(existing, "LastAttachment");
            mcb.Repositories = ParseRepositoryList(existing["Repositories"] as string);
            mcb.AnchorKind = existing["AnchorKind"] as string;

            return mcb;
        }

        /// <summary>
        /// Splits on spaces, semicolons or commas and trims each piece; empty pieces are kept, so
        /// "a;;b" gives ["a", "", "b"], and a null cell gives null.
        /// </summary>
        private List<string> ParseRepositoryList(string argument)
        {
            var retval = argument != null
                ? argument.Split(new char[] { ' ', ';', ',' }).Select(s => s.Trim()).ToList()
                : null;

            return retval;
        }
    }
}
