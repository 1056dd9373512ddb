/*
 * Fluent reader: WithActor returns a reader for an actor, and Read turns an untyped argument into
 * a stream.
 */
using System.IO;

using Common;

using QUASADEX.Interfaces;


namespace QUASADEX.Interfaces
{
    [ObjectFactory]
    public interface IEncryptionReader
    {
        #region Members

        IEncryptionReader WithActor(object argument);

        Stream Read(object argument);
        #endregion
    }
}
