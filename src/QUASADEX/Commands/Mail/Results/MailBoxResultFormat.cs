/*
 * Mailbox result formats 0 to 7; Unspecified at 0 is a separate member from None at 3.
 */
namespace QUASADEX.Commands.Mail.Results
{

public enum MailBoxResultFormat
{
    Unspecified = 0,
    Row         = 1,
    Detail      = 2,
    None        = 3,
    Handle      = 4,
    Collection  = 5,
    Descriptor  = 6,
    Rendering   = 7
}
}
