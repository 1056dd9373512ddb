using System;

namespace DRATAVEL.Data
{
    /// <summary>
    /// Selects the attachments a query returns.
    /// </summary>
    public class QueryParameters
    {
        public string ContentType;

        public DateTime After;

        public DateTime Before;

        public QueryDirection Direction;

        public int Fetch;
    }
}
