using System.Collections.Generic;

using Communication.Interfaces;

using QUASADEX.Commands.Mail.Elements;
using QUASADEX.Commands.Mail;

namespace QUASADEX.Interfaces.Converter
{
    /// <summary>
    /// Converts mail from and to the forms the commands use.
    /// </summary>
    public interface IMailConverter
    {
        IEnumerable<MailMessageReferenceElement> ExtractReferences(IMailMessage message);

        MailRecipientSpecifier ConvertToRecipientSpecifier(IExecutionContext ec, object argument);
    }
}
