/*
 * Stream content that also offers Close and Dispose.
 */
using System;

namespace DORLERIA.Streams {
  public interface IDynamicStreamContent: IStreamContent,IDisposable {
    void Close();
    }
  }
