using System.Collections.Generic;

using Communication.Interfaces;

using QUASADEX.Commands.Mail.Elements;

namespace QUASADEX.Interfaces.Converter
{
    /// <summary>
    /// Converts mail from and to the forms the commands use.
    /// </summary>
    public interface IMailConverter
    {
        IEnumerable<MailMessageReferenceElement> ExtractReferences(IMailMessage message);
    }
}
