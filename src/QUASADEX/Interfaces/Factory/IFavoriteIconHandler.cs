/*
 * Holds favorite icon content as a settable BinaryContentSpecifier.
 */
using QUASADEX.Commands.Content.Specifiers;

namespace QUASADEX.Interfaces.Factory
{
    [Common.ObjectFactory]
    public interface IFavoriteIconHandler
    {
        BinaryContentSpecifier Content { get; set; }
    }
}
