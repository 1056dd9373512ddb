/*
 * Named file with a Content stream, asynchronous Open and Close, and a FileModified event.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace DORLERIA.Interfaces {
  public interface IFileAccessor {
    Stream Content { get; }
    string FileName { get; }
    bool IsOpen { get; }
    event EventHandler FileModified;
    Task Open(bool exclusive);
    Task Close();
    }
  }
