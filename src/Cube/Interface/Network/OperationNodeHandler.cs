namespace Cube.Interface.Network { public delegate void OperationNodeHandler(object sender, OperationNodeEventArgs e); }
