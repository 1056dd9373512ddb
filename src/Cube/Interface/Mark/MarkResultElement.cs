/*
 * Common base for mark result elements: target addresses, a per-type code, and a string form
 * naming type and code.
 */
using Cube.Interface.Network;

namespace Cube.Interface.Mark 
{
  public abstract class MarkResultElement
  {
    public Address[]          Addresses;

    public abstract MarkCode  Code { get; }

    public override string ToString() => $"{GetType().Name}({Code.ToString()})";
  }
}
