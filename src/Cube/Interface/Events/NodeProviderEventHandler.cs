namespace Cube.Interface.Events { public delegate void NodeProviderEventHandler(object sender, NodeProviderEventArgs e); }
