/*
 * Yields the key-exchange container, the encryption cryptogram and the 1675 key-exchange content
 * type as one type set.
 */
using System;
using System.Collections.Generic;
using QUASADEX.Commands.Security;
using QUASADEX.ContentTypes.Security;
using Common;

namespace QUASADEX.Security
{
    internal class KeyExchangeTypeSet : ITypeSet
    {
        public IEnumerable<Type> GetTypes()
        {
            yield return typeof (KeyExchangeContainer);
            yield return typeof (EncryptionCryptogram);
            yield return typeof (KeyExchange1675ContentType);
        }
    }
}
