using System;

namespace DORLERIA.Publications.Data
{
    /// <summary>
    /// The disposition of a message either being read or sent.
    /// </summary>
    [Serializable]
    public enum MessageDisposition
    {
        /// <summary>
        /// Values are spaced so new stages can be inserted in order; Read follows Received.
        /// </summary>
        None = 0,
        Draft = 100,
        Sent = 200,
        Received = 300,
        Read = 330,
        Deleted = 900
    }
}
