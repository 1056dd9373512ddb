/*
 * Message-only exception for missing streams, with no inner-exception constructor.
 */
using System;
using Common;

namespace DORLERIA.Exceptions {
  public class StreamNotFoundException: Exception {
    public StreamNotFoundException(string message) : base(message) {
      }
    }
  }
