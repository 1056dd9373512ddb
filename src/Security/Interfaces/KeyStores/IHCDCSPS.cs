/*
 * Key-store service that computes a signature over a message from a secret and a signer key,
 * returning r and s, and verifies such a pair.
 */
using Common;
using System;
using static Security.Interfaces.KeyStores.IKeyStoreService;

namespace Security.Interfaces.KeyStores
{
    public interface IHCDCSPS : IKeyStoreService
    {
        void CalculateSignature(Key secret, Key signer, byte[] m, out Byte[] r, out byte[] s);
        bool VerifySignature(Key secret, Key signer, byte[] m, Byte[] r, byte[] s);
    } // IHCDCSPS

} // Security.Interfaces.KeyStores
