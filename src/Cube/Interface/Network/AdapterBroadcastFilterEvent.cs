namespace Cube.Interface.Network { public delegate void AdapterBroadcastFilterEvent(object sender, AdapterBroadcastFilterArgs e); }
