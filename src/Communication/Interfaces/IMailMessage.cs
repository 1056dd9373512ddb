using System;
using System.Collections.Generic;

namespace Communication.Interfaces
{
    /// <summary>
    /// A mail message; its elements (body, references, attachments) are asked for by type.
    /// </summary>
    public interface IMailMessage
    {
        IEnumerable<object> GetElement(Type type, object argument);
    }
}
