namespace Cube.Interface.Network { public delegate void AdapterManagementKeyEventHandler(object sender, AdapterManagementKeyEventArgs e); }
