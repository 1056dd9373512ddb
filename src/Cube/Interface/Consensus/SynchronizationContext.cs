using Cube.Interface.Network;
using System.Linq;

namespace Cube.Interface.Consensus {
  /// <summary>
  ///   Describes the parameters used for synchronization.
  /// </summary>
  public class SynchronizationContext {
    /// <summary>
    ///   Gets the method.
    /// </summary>
    public CubeMethod         Method { get; }

    /// <summary>
    ///   Gets the address from which the message was sent.
    /// </summary>
    public Address            Sender { get; }

    /// <summary>
    ///   Gets the sequence number.
    /// </summary>
    public long             Sequence { get; }

    /// <summary>
    ///   Gets a value indicating whether the method requires to work in
    ///     an exclusive mode.
    /// </summary>
    public bool    RequireExclusive  { get; }

    /// <summary>
    ///   Initializes a new instance of the <see cref="SynchronizationContext"/>
    ///     class with the specified parameters.
    /// </summary>
    /// <param name="sender">
    ///   address from which the message was sent.
    /// </param>
    /// <param name="sequence">sequence number.</param>
    /// <param name="method">method.</param>
    public SynchronizationContext(Address sender, long sequence, CubeMethod method)
    {
      Method           = method;
      Sender           = sender;
      Sequence         = sequence;
      // Only ATTACH and DETACH need exclusive processing; every other method may run concurrently.
      RequireExclusive = new[] { CubeMethod.ATTACH, CubeMethod.DETACH }.Contains(method);
    }

    public override string ToString() => $"{GetType().Name}({Method.ToString()}, {Sequence.ToString()})";
  }
}
