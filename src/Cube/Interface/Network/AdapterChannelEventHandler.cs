namespace Cube.Interface.Network { public delegate void AdapterChannelEventHandler(object sender, AdapterChannelEventArgs e); }
