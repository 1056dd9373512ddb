/*
 * COPY variant of the shared copy/move action, passing false for move.
 */
namespace Communication.Server.DAV.Actions;

internal class DAV_COPY: DAVCopyMoveAction
{
    public DAV_COPY(DAVContext davc)
        : base(davc, false)
    {
    }
}
