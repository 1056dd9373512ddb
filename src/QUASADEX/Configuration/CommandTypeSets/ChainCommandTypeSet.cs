/*
 * Supplies the chain kind types and the chain open, read and write command types as a fixed
 * ITypeSet.
 */
namespace QUASADEX.Configuration.CommandTypeSets
{

    /// <summary>Provides the types of the chain command type set.</summary>
    public class ChainCommandTypeSet : Common.ITypeSet
    {
        private static readonly System.Type[] _types = new System.Type[]
        {
            typeof(QUASADEX.StereoTypes.ChainKind),
            typeof(QUASADEX.StereoTypes.DefaultChainKind),
            typeof(QUASADEX.Commands.Chain.ChainCommand),
            typeof(QUASADEX.Commands.Chain.ChainOpenCommand),
            typeof(QUASADEX.Commands.Chain.ChainReadCommand),
            typeof(QUASADEX.Commands.Chain.ChainWriteCommand)
        };

        public System.Collections.Generic.IEnumerable<System.Type> GetTypes()
        {
            // Returns the static array itself rather than an iterator, so every call hands back
            // the same array instance.
            return _types;
        }
    }
}
