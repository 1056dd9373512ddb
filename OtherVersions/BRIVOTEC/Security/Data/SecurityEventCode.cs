/*
 * Enumerates security event kinds; Unspecified is first and so takes value 0, which a
 * default-initialized code reads as.
 */
namespace BRIVOTEC.Security.Data
{
    public enum SecurityEventCode
    {
        Unspecified,
        NodeAuthCertCreate,
        NodeValCertCreate,
        AccessTicketCreate,
        ClientCertCheck,
        NodeCertCheck,
        AccessTicketReceive,
        NodeContingentCertIssued,
        NodeContingentCertAccepted
    }
}
