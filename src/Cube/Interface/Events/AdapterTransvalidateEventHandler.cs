namespace Cube.Interface.Events { public delegate void AdapterTransvalidateEventHandler(object sender, AdapterTransvalidateEventArgs args); }
