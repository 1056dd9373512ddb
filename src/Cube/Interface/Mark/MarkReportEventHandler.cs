namespace Cube.Interface.Mark { public delegate void MarkReportEventHandler(object sender, MarkReportEventArgs e); }
