using System;

namespace Cube.Interface.Consensus {
  /// <summary>
  ///  Describes the event arguments to pass for the node consensus event.
  /// </summary>
  public class NodeConsensusEventArgs : EventArgs {
    public byte[] Key { get; }

    /// <summary>
    ///   Gets the persisted node consensus state.
    /// </summary>
    public IPersistedNodeKeyState PS { get; }

    /// <summary>
    ///   Initializes a new instance of the <see cref="NodeConsensusEventArgs"/>
    ///     class with the specified parameters.
    /// </summary>
    /// <param name="key">storage key.</param>
    /// <param name="ps">persisted node consensus state.</param>
    public NodeConsensusEventArgs(byte[] key, IPersistedNodeKeyState ps)
    {
      // Both values are stored as given, with no null checks.
      Key = key;
      PS  = ps;
    }
  }
}
