namespace Cube.Interface.Events { public delegate void MonitorReportEventHandler(object source, MonitorReportEventArgs args); }
