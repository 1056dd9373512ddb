/*
 * Exposes the Drivers list as this source's records. GetRecords returns the list itself, or null
 * if Drivers was never set.
 */
using System.Collections.Generic;

namespace QUASADEX.Commands.Security;

public class KeyStoreDriverInfoCollection : RecordSource<KeyStoreDriverInfo>
{
    public List<KeyStoreDriverInfo> Drivers;

    public override IEnumerable<object> GetRecords() => this.Drivers;
}
