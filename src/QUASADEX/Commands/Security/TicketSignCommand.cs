/*
 * Security command holding a signer and an argument, with no grammar attribute.
 */
namespace QUASADEX.Commands.Security;

using QUASADEX.Interfaces;

public class TicketSignCommand : SecurityCommand
{
    public object Signer, Argument;
}
