/*
 * Holds received messages keyed by content key, with the default view sorted newest first by
 * publication time. InsertMessage adds a MessageResult and its publication record once, and
 * afterwards only refreshes its disposition. RecordToMessage and GetMessage read a row back into a
 * MessageResult by column position. GetPublicationRecords rebuilds the stored publication records
 * from the rows.
 */
using System.Collections.Generic;
using System.Data;
using DORLERIA.Messages.Abstract;
using DORLERIA.Publications.Data;
using Common;

namespace DORLERIA.Messages.Tables
{
	public class MessageTable : MdsDataTable
	{
		public MessageTable()
			: base("Messages")
		{
	        // Column order matters: RecordToMessage reads cells by index, so inserting or moving a
	        // column here shifts those indices.
	        var pkey = Columns.Add("ContentKey", typeof (byte[]));
	        pkey.AllowDBNull = false;

	        Columns.Add("PublicationKey", typeof (byte[]));
	        Columns.Add("PublicationTime", typeof (System.DateTime));
	        Columns.Add("SignerUserName", typeof (string));
	        Columns.Add("Recipient", typeof (string));
	        Columns.Add("DisplayName", typeof (string));                    // Friendly name of the publication
	        Columns.Add("Description", typeof (string));                    // Description of the publication
            Columns.Add("MessageIntent", typeof(string));
            Columns.Add("CollectionURI", typeof (string));
            Columns.Add("Disposition", typeof(MessageDisposition));
            Columns.Add("LastModified", typeof(System.DateTime));

            Columns.Add("PublicationContent", typeof(byte[]));              // Publication content data
            Columns.Add("SignatureDisposition", typeof(SignatureDisposition));
			Columns.Add("ChannelAnchorKey", typeof (byte[]));
			Columns.Add("ContentType", typeof(string));                     // Publication resource content type
			Columns.Add("ContentIndex", typeof(string));                    // Publication resource content index
			Columns.Add("RepositoryLocation", typeof(string));              // Source repository location of a downloaded publication
            var pidcol = Columns.Add("PublicationIdentifier", typeof(string));     // Publication identifier

            Columns.Add("ConversationRoot", typeof(string));                       // ConversationRoot
            Columns.Add("InResponseTo", typeof(string));                       // InResponseTo
            Columns.Add("ForwardedFrom", typeof(string));                       // ForwardedFrom;

            PrimaryKey = new[] { pkey };
            // The sort applies only to DefaultView; Rows keeps insertion order.
            DefaultView.Sort = "PublicationTime DESC";
        }

		#region InsertMessage
		/// <summary>
		/// Returns true when a new row is added. For a content key already present, only
		/// Disposition is overwritten and false is returned, so other fields of a repeated message
		/// are not refreshed.
		/// </summary>
		public bool InsertMessage(MessageResult m)
		{
			bool retval;

            var existing = Rows.Find(m.ContentKey);

            if (null != existing)
            {
                existing["Disposition"] = m.Disposition;
                retval = false;
            }
            else
            {
                var row = this.NewRow();

                row["ContentKey"] = m.ContentKey;
                row["PublicationKey"] = m.PublicationKey;
                row["PublicationTime"] = m.PublicationTime;
                row["SignerUserName"] = m.SignerUserName;
                row["SignatureDisposition"] = m.SignatureDisposition;
                row["Recipient"] = m.Recipient;
                row["DisplayName"] = m.DisplayName;
                row["Description"] = m.Description;
                row["MessageIntent"] = m.MessageIntent;
                row["CollectionURI"] = m.CollectionURI;
                row["Disposition"] = m.Disposition;
                row["LastModified"] = m.LastModified;

                // Content, type, index, anchor key and repository location come from the message's
                // publication record, not from the message itself.
                row["PublicationContent"] = m.Record.Content;
                row["ContentType"] = m.Record.ContentType;
                row["ContentIndex"] = m.Record.ContentIndex;
                row["ChannelAnchorKey"] = m.Record.AnchorKey;
                row["RepositoryLocation"] = m.Record.RepositoryLocation;

                row["PublicationIdentifier"] = m.PublicationIdentifier;
                row["ConversationRoot"] = m.ConversationRoot;
                row["InResponseTo"] = m.InResponseTo;
                row["ForwardedFrom"] = m.ForwardedFrom;

                Rows.Add(row);
				
				retval = true;
			}

			return retval;
		}
		#endregion

        /// <summary>
        /// Indices 11 and 13 to 16, the content and record fields, are skipped, so the result
        /// carries no publication content. A disposition cell that is not a boxed int reads as 0.
        /// </summary>
        public MessageResult RecordToMessage(DataRow row)
        {
            // Origin marks the message as read from this table.
            var m = new MessageResult { Origin = MessageOrigin.Table };

            // Must match row indices to the above column names
            m.ContentKey = (byte[]) row[0];                     // ContentKey
            m.PublicationKey = (byte[])row[1];                  // PublicationKey
            // Direct casts throw on DBNull, so PublicationTime and LastModified must hold values
            // in every row read here.
            m.PublicationTime = (System.DateTime)row[2];           // PublicationTime
            m.SignerUserName = row[3] as string;                     // Signer

            m.Recipient = row[4] as string;                     // Recipient
            m.DisplayName = row[5] as string;                   // DisplayName
            m.Description = row[6] as string;                   // Description
            m.MessageIntent = row[7] as string;                 // MessageIntent
            m.CollectionURI = row[8] as string;                 // CollectionURI
            m.Disposition = (MessageDisposition)ReadInt32(row, 9);       // MessageDisposition
            m.LastModified = (System.DateTime)row[10];          // LastModified
            m.SignatureDisposition = (SignatureDisposition)ReadInt32(row, 12);       // SignatureDisposition

            m.PublicationIdentifier = row[17] as string;        // PublicationIdentifier
            m.ConversationRoot = row[18] as string;             // ConversationRoot
            m.InResponseTo = row[19] as string;                 // InResponseTo
            m.ForwardedFrom = row[20] as string;                // ForwardedFrom

            return m;
        }

        /// <summary>
        /// Enumerates Rows lazily in insertion order, not in the sorted view. A row with a signer
        /// gets a single signature that holds only the user name; its disposition is not restored.
        /// </summary>
        public IEnumerable<PublicationRecord> GetPublicationRecords()
        {
            foreach (DataRow row in Rows)
            {
                var record = new PublicationRecord();

                // These direct casts need a value in each of these columns; a DBNull cell makes
                // the cast throw.
                record.ContentKey = (byte[])row["ContentKey"];
                record.AnchorKey = (byte[])row["ChannelAnchorKey"];
                record.ContentIndex = (string)row["ContentIndex"];
                record.ContentType = (string)row["ContentType"];
                record.Content = (byte[])row["PublicationContent"];
                record.PublicationTime = (System.DateTime)row["PublicationTime"];

                var signerobj = row["SignerUserName"];
                if (signerobj is string signername)
                {
                    var signature = new PublicationSignature();

                    signature.UserName = signername;

                    record.Signatures = new List<PublicationSignature>();
                    record.Signatures.Add(signature);
                }

                yield return record;
            }
        }

        ///////////////////////////////////////////////////////////////////////
        // MessageTable.GetMessage
        public MessageResult GetMessage(byte[] ckey)
        {
            MessageResult retval = null;
            var row = Rows.Find(ckey);

            if (null != row)
            {
                retval = RecordToMessage(row);
            }

            return retval;
        }
    }
}
