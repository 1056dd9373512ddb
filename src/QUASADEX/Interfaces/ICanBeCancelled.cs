using QUASADEX.Attributes;

namespace QUASADEX.Interfaces
{

/////////////////////////////////////////////////////////////////////////////////////////////////
//
// Title..........: ICanBeCancelled
// Notes..........: If the subject is able to respond to a cancel signal,
//                  it should implement this interface.
//
/////////////////////////////////////////////////////////////////////////////////////////////////

public interface ICanBeCancelled
{   
    /// <summary>
    /// Called to ask the implementer to stop its work.
    /// </summary>
    void Cancel();
}
}
