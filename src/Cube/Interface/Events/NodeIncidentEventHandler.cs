namespace Cube.Interface.Events { public delegate void NodeIncidentEventHandler(object sender, NodeIncidentEventArgs args); }
