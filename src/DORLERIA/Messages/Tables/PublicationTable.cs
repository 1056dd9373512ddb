/*
 * Maps publication identifiers to the content key of the message that carries them. InsertMessage
 * records a message's identifier and key, and GetContentKey looks the key up.
 */
using DORLERIA.Messages.Abstract;
using DORLERIA.Publications.Data;
using Common;

namespace DORLERIA.Messages.Tables
{
	public class PublicationTable : MdsDataTable
	{
        public PublicationTable()
            : base("Publication")
        {
            var pidcol = Columns.Add("PublicationIdentifier", typeof(string));
            var cckey = Columns.Add("ContentKey", typeof(byte[]));

            PrimaryKey = new[] { pidcol };
        }

        public void InsertMessage(MessageResult m)
        {
            Insert(m.PublicationIdentifier, m.ContentKey);
        }

        /// <summary>
        /// Ignores a null identifier or key and keeps the first content key seen for an identifier:
        /// inserting ("p1", k1) and then ("p1", k2) leaves k1.
        /// </summary>
        public void Insert(string pid, byte[] ckey)
        {
            if (pid != null && ckey != null)
            {
                var existing = Rows.Find(pid);

                if (null != existing)
                {
                    // an existing publication keeps its content key
                }
                else
                {
                    var row = NewRow();
                    row[0] = pid;
                    row[1] = ckey;
                    Rows.Add(row);
                }
            }
        }

        /// <summary>
        /// Returns null when the identifier is unknown.
        /// </summary>
        public byte[] GetContentKey(string pid)
        {
            byte[] retval = null;
            var row = Rows.Find(pid);

            if (null != row)
            {
                retval = row[1] as byte[];
            }

            return retval;
        }
    }
}
