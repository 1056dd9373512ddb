
/*
 * A copy-move action constructed with the move flag set to true.
 */
namespace Communication.Server.DAV.Actions
{
    internal class DAV_MOVE : DAVCopyMoveAction
    {
        public DAV_MOVE(DAVContext davc)
            : base(davc, true) {}
    }
}
