using QUASADEX;
using QUASADEX.Attributes;
using QUASADEX.Attributes.HTML;
using QUASADEX.StereoTypes;
using QUASADEX.StereoTypes.Mail;
using QUASADEX.Commands;
using QUASADEX.Interfaces;
using QUASADEX.Commands.Publication;
using QUASADEX.Commands.Namespace.Results;
using QUASADEX.Commands.Identifiers;
using QUASADEX.Commands.Mail.Results;
using QUASADEX.Commands.Mail.Parameters;
using QUASADEX.Commands.Workspace;
using QUASADEX.Commands.Mail.Specifiers;
using QUASADEX.Commands.Mail.Elements;
using QUASADEX.Commands.Mail.Renderings;
using Common;

namespace QUASADEX.Commands.Mail
{
}
