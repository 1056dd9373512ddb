/*
 * Postal address element identifiers with fixed, non-consecutive values from 3 to 43; no member is
 * 0, so default(PostalAddressElementIdentifier) matches no named element.
 */
namespace QUASADEX.Commands.Mail.Parameters
{

public enum PostalAddressElementIdentifier
{
    CommonName          = 3,
    Surname             = 4,
    CountryName         = 6,
    LocalityName        = 7,
    StateOrProvinceName = 8,
    StreetAddress       = 9,
    OrganizationUnit    = 10,
    Title               = 12,
    PostalCode          = 17,
    Telephone           = 20,
    GivenName           = 42,
    Initials            = 43
}
}
