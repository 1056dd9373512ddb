/*
 * Presentation view kinds: Default is 0, Thumbnail 1 and Headerless 2.
 */
namespace QUASADEX.Commands.Presentation
{

public enum ViewKind
{
    Default    = 0,
    Thumbnail  = 1,
    Headerless = 2
}
}
