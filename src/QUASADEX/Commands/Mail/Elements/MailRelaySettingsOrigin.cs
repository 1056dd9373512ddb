/*
 * Source of mail relay settings, 0 to 4, with Unspecified as the zero default.
 */
namespace QUASADEX.Commands.Mail.Elements
{

public enum MailRelaySettingsOrigin
{
    Unspecified      = 0,
    DefaultSender    = 1,
    Principal        = 2,
    DefaultRecipient = 3,
    Domain           = 4
}
}
