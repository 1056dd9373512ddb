/*
 * Describes one manifest keyword by its text and flags.
 */
namespace DORLERIA.Publications.Data
{
    public class ManifestKeyword
    {
        public string Text;
        public bool IsImplicit;
        public bool IsCaseSensitive;
    }
}
