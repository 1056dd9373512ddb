/*
 * Ranks handle kinds for shutdown on an int scale from Lowest at 0 to Highest at 100, with Invalid
 * set to -1, outside that range.
 */
namespace QUASADEX.Interfaces
{

public enum HandleShutdownPriority : int
{
    Lowest          =   0,
    Network         =   5,
    Security        =  10,
    Principal       =  15,
    Storage         =  20,
    CommandRouter   =  25,
    ChangeStore     =  27,
    Namespace       =  30,
    Conversations   =  35,
    Server          =  40,
    Task            =  50,
    Highest         = 100,
    Invalid         = (-1)
}
}
