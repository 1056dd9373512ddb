using QUASADEX;
using QUASADEX.Attributes;
using QUASADEX.Language;
using QUASADEX.Language.Abstract;

namespace QUASADEX.Commands.Mail
{
	/*********************************************************************************************/
    [HelpGroup("General")]
    public abstract class MailCommand : ICommandBase
    {
    }
}
