/*
 * Key-store service for DSA signatures: signing returns the r and s values through out parameters,
 * and verification takes them back.
 */
using System;
using static Security.Interfaces.KeyStores.IKeyStoreService;

namespace Security.Interfaces.KeyStores
{
    public interface IDSASigner : IKeyStoreService
    {
        void DSASign(byte[] m, Key key, out Byte[] rout, out Byte[] sout);
        bool DSAVerify(Byte[] m, Key key, Byte[] rin, Byte[] sin);
    } // IDSASigner

} // Security.Interfaces.KeyStores
