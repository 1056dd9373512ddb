/*
 * Result of ParseUserName: base name, its kind, key ID, validity and error.
 */
namespace DORLERIA.Security.Data
{
  using System;

  public class UserNameInfo
  {
    public string BaseName;

    public UserBaseNameKind BaseKind;

    public byte[] KeyID;

    public bool IsValid;

    public Exception Error;
  }
}
