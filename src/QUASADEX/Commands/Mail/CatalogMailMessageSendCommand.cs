using System.Collections.Generic;

using Common;

using QUASADEX;
using QUASADEX.Language;
using QUASADEX.Language.Abstract;

using QUASADEX.Attributes;
using QUASADEX.Commands.Namespace.Locators;
using QUASADEX.Commands.Mail.Specifiers;

namespace QUASADEX.Commands.Mail
{
    /*********************************************************************************************/
    public class CatalogMailMessageSendCommand : MailCommand
    {
        /*****************************************************************************************/
        public object Actor;
        
        /*****************************************************************************************/
        public NetworkMailRecipientSpecifier Sender;

        /*****************************************************************************************/
        public object Message;
        
        /*****************************************************************************************/
        public List< NetworkMailRecipientSpecifier> Recipients = new List<NetworkMailRecipientSpecifier >();
    }
}
