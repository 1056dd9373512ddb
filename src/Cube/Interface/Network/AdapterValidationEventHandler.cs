namespace Cube.Interface.Network { public delegate void AdapterValidationEventHandler(object sender, AdapterValidationEventArgs e); }
