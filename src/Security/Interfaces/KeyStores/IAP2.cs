/*
 * Key-store service with four operations over three keys and a data buffer: creating and verifying
 * a challenge, and creating and verifying a response.
 */
using System;
using static Security.Interfaces.KeyStores.IKeyStoreService;

namespace Security.Interfaces.KeyStores
{
    public interface IAP2 : IKeyStoreService
    {
        Byte[] CreateChallenge(Key R1, Key C, Byte[] data, Key R2);
        bool VerifyChallenge(Key R1, Key R2, Key C, Byte[] data, Byte[] s2);

        Byte[] CreateResponse(Key R1, Key R2, Key C, Byte[] data, Byte[] s2);
        bool VerifyResponse(Key R1, Key R2, Key C, Byte[] data, Byte[] S2, Byte[] S3);
    } // IAP2

} // Security.Interfaces.KeyStores
