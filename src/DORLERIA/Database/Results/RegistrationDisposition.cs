/*
 * Registration outcomes are zero for unmodified and one for inserted.
 */
namespace DORLERIA.Database.Results {
    public enum RegistrationDisposition {
        Unmodified    = 0,
        Inserted      = 0x1
    }
}
