namespace Cube.Interface.Events { public delegate void NodeTransferEventHandler(object sender, NodeTransferEventArgs args); }
