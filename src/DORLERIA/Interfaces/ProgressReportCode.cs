/*
 * Progress phases; end is zero, so a default value reads as end.
 */
namespace DORLERIA.Interfaces {
  public enum ProgressReportCode {
    end=0,
    start=1,
    working=2,
    }
  }
