namespace Cube.Interface.Events { public delegate void NodeImportEventHandler(object sender, NodeImportEventArgs e); }
