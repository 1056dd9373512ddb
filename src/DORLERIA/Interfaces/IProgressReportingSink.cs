/*
 * Receiver that accepts progress reports together with their sender.
 */
namespace DORLERIA.Interfaces {
  public interface IProgressReportingSink {
    void Report(object sender, ProgressReportEventArgs report);
    }
  }
