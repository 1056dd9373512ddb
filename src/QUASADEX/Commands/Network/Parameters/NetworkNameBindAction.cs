/*
 * Action on a network name binding: Inquiry is the zero default, Add is 1 and Remove is 2.
 */
namespace QUASADEX.Commands.Network.Parameters
{

public enum NetworkNameBindAction
{
    Inquiry = 0,
    Add     = 1,
    Remove  = 2
}
}
