/*
 * Chain handle with an anchor, a current value and a next sequence number. Put stores a stream and
 * returns a byte array plus a StreamLocator through an out parameter; blocks are read with
 * ChainReadParameters and written with ChainWriteParameters.
 */
using QUASADEX.Attributes;
using QUASADEX.Commands;
using QUASADEX.Commands.Chain;
using QUASADEX.Exceptions;

namespace QUASADEX.Interfaces
{
/////////////////////////////////////////////////////////////////////////////////////////////////
//
// Title..........: IChainHandle
// Comments.......: This interface represents the handle to a chain.
//
/////////////////////////////////////////////////////////////////////////////////////////////////

public interface IChainHandle : IHandle, IHandleObjectWithLabel
{
    //
    // Description
    //
    byte[] Anchor { get; }
    byte[] Current { get; }
    /// <summary>
    /// long, so sequence numbers have a 64-bit range.
    /// </summary>
    long NextSequence { get; }

    //
    // Modification
    //
    byte[] Put(System.IO.Stream content, out StreamLocator locator);
    ChainBlockCollection Read(ChainReadParameters parameters);
    /// <summary>
    /// Opens one block's content as a Stream from its ChainBlockInfo.
    /// </summary>
    System.IO.Stream GetContent(ChainBlockInfo info);
    void Write(ChainWriteParameters parameters);
}
}
