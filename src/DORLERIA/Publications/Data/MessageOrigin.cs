/*
 * Serializable origin of a message: none, a publication, or a table.
 */
using System;

namespace DORLERIA.Publications.Data
{
    [Serializable]
    public enum MessageOrigin
    {
        None        = 0,
        Publication = 1,
        Table       = 2
    }
}
