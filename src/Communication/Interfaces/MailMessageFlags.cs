using System;

namespace Communication.Interfaces
{
    /// <summary>
    /// Status flags of a message in a mail box.
    /// </summary>
    [Flags]
    public enum MailMessageFlags
    {
        None = 0,
    }
}
