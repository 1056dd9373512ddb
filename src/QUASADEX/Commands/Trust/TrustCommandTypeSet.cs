/*
 * Yields the six trust command types one at a time, in a fixed order.
 */
using System;
using System.Collections.Generic;
using Common;

namespace QUASADEX.Commands.Trust;

public class TrustCommandTypeSet : ITypeSet
{
  public IEnumerable<Type> GetTypes()
  {
    yield return typeof(TrustCommand);
    yield return typeof(TrustQualifyCommand);
    yield return typeof(TrustInquiryCommand);
    yield return typeof(TrustServiceGrantQueryCommand);
    yield return typeof(TrustGetCommand);
    yield return typeof(TrustImportCommand);
  }
}
