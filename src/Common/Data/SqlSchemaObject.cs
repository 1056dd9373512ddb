/*
 * Holds one schema object's type, name and SQL tail, plus a checksum that the installer records as
 * the object's version.
 */
using System;
using System.IO;

namespace Common.Data
{
  public class SqlSchemaObject
  {
    public SqlSchemaObjectType ObjectType { get; private set; }
    public string Name { get; private set; }
    public string SQL { get; private set; }
    public string Checksum { get; private set; }

    public SqlSchemaObject(SqlSchemaObjectType sotype, string name, string sqltail)
    {
      if (sotype == SqlSchemaObjectType.none) throw new ArgumentNullException(nameof(sotype));
      if (name == null) throw new ArgumentNullException(nameof(name));

      ObjectType = sotype;
      Name = name;
      SQL = sqltail;
      // SHA-256 over the bytes of the SQL text, so any edit to it, whitespace included, yields a
      // new checksum and counts as a new version.
      Checksum = System.Security.Cryptography.SHA256.Create().ComputeHash(SQL.ToUTF8()).ToBase32();
    }
  }
}
