/*
 * Abstract base for the state objects that ECICertificate2 switches between.
 */
namespace Security.ECIC
{
public abstract class CertificateState {   }
}
