#region BRIVOTEC.Common/Security/CubeNetPublicKeyInfo.cs
namespace BRIVOTEC.Security
{
    /// <summary>
    /// Lists the values that CubeNetPublicKeyInfo.Format can report.
    /// </summary>
    public enum CubeNetKeyFormat
    {
        SubjectPublicKey,

        X509EncodedCertificate,
    }
}
#endregion
