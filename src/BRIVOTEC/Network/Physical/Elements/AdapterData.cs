/*
 * Mutable record of public fields describing an adapter: its address, physical endpoints, software
 * version, network name and a local flag.
 */
using System.Collections.Generic;

namespace BRIVOTEC.Network.Physical.Elements
{
  public class AdapterData
  {
    public NetworkAddress     AdapterAddress;
    public List<string>       PhysicalEndpoints;
    public int                SoftwareVersion;
    public string             NetworkName;
    public bool               IsLocal;

    public AdapterData() { }
    public override string ToString() => GetType().Name;
  }
}
