/*
 * Declares one mail contract: Open takes two untyped objects and returns an
 * IAuthenticationSession.
 */
using System;
using Common;
using Security.Interfaces.Authentication;
using Security.Interfaces;

namespace Communication.Interfaces.Mail
{
  public interface IMailAuthenticationManager
  {
    IAuthenticationSession Open(Object argument, Object service);
  }
}
