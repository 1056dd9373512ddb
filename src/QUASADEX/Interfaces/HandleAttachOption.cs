/*
 * Handle attach options with lowercase names: none 0, capture 1 and visible 2.
 */
using QUASADEX.Attributes;
using QUASADEX.Commands;
using QUASADEX.Exceptions;
using Common;

namespace QUASADEX.Interfaces
{

public enum HandleAttachOption
{
    none = 0,
    capture = 1,
    visible = 2
}
}
