/*
 * Declares two password contracts built on the Key type. IPasswordStore also carries every member
 * of IKeyStoreService, while IPasswordStore2 stands alone. Neither holds state: results leave only
 * through return values and out parameters.
 */
namespace Security.Interfaces.KeyStores
{
    using Security;

    public interface IPasswordStore : IKeyStoreService
    {
        /// <summary>
        /// Hands back two byte arrays through r and s instead of a Key; CreatePasswordVerifier has
        /// the same signature.
        /// </summary>
        void BeginPasswordActivation(byte[] ph1, Key c, Key seph, out byte[] r, out byte[] s);

        Key DecryptPasswordActivation(Key c, Key seph, byte[] c1, byte[] c2);

        void ContinuePasswordActivation(byte[] ph1, Key c, Key seph, string ac, out byte[] r);

        bool VerifyPasswordActivation(Key c, Key key, Key seph, string ac, byte[] ver);

        Key Decrypt(Key key, byte[] c1, byte[] c2);

        void CreatePasswordVerifier(byte[] ph1, Key c, Key seph, out byte[] r, out byte[] s);

        /// <summary>
        /// Takes as inputs r and s, the names BeginPasswordActivation and CreatePasswordVerifier
        /// give their out parameters.
        /// </summary>
        bool VerifyPasswordLogin(Key c, Key key, byte[] r, byte[] s);

        Key ComputePasswordVerificationKey(Key c, byte[] ph1);
    }

    public interface IPasswordStore2
    {
        /// <summary>
        /// Its out parameter s1 shares its name with the s1 input of PW2ActivationApply.
        /// </summary>
        Key PW2ActivationRequest(Key c, Key seph, byte[] v, out byte[] s1);

        Key PW2ActivationApply(Key c, Key seph, byte[] v, byte[] r1, byte[] s1, string label, out Key u0, out byte[] r2net, out byte[] u1, out byte[] s2);

        void PW2SetPasswordRequest(Key c, Key seph, byte[] v, byte[] p, Key r1, byte[] r2net, byte[] u1, byte[] s2net, string ac, out byte[] c3net, out byte[] s3net, out byte[] r3net);

        void PW2SetPasswordApply(Key c, Key aphik, byte[] v, Key u0, string label, string ac, byte[] r3net, byte[] s3net, byte[] c3net);

        /// <summary>
        /// The only member here taking no Key c, working from label alone.
        /// </summary>
        void PW2Verify1(string label, out Key u0net, out byte[] u1net);

        void PW2Verify2(Key c, Key seph, byte[] v, byte[] p, byte[] u1, out byte[] rnet, out byte[] snet);

        Key PW2Verify3(Key c, Key seph, byte[] v, Key u0net, byte[] rnet, byte[] snet);

        void PW2ChangePasswordRequest(Key c, Key seph, byte[] v, byte[] p1, Key r1net, byte[] r2net, byte[] u1, byte[] s2net, byte[] p2, out byte[] r3net, out byte[] c3net, out byte[] c4net, out byte[] s3net);

        bool PW2ChangePasswordApply(Key c, Key seph, byte[] v, Key aphik, Key u0net, byte[] c3net, byte[] c4net, byte[] r3net, byte[] s3net);
    }
}
