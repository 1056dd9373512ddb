/*
 * Plain export filter: a NotBefore timestamp and a row count limit.
 */
using System;
namespace Cube.Interface.Bulk {
  public class ExportParameters {
    public DateTime NotBefore;
    public int RowCountLimit;
  }
}
