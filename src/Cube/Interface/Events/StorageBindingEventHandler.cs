namespace Cube.Interface.Events { public delegate void StorageBindingEventHandler(object sender, StorageBindingEventArgs args); }
