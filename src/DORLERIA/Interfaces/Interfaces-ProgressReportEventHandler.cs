/*
 * Event handler signature carrying a sender and ProgressReportEventArgs.
 */
namespace DORLERIA.Interfaces {
  public delegate void ProgressReportEventHandler(object sender, ProgressReportEventArgs args);
  }
