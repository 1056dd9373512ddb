namespace Security.Methods.Signature
{
/// <summary>
/// A marker type with no members. It only identifies the ECIC signature method.
/// </summary>
public class ECICSignatureMethod : SignatureMethod {
// derived signature methods can be used to discriminate on
// any [ICertificate] type we using.
}
}
