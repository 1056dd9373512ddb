/*
 * Parses a SQL script header with a small state machine over TokenReader tokens. It expects a
 * start-of-file token, then optional comments, then 'create', an optional 'or alter', an object
 * type and a name. From the first token after the name, the raw input text is kept as the object's
 * definition tail, and reading stops once that tail is captured. The string overload turns its
 * text into a stream and reuses the stream path.
 */
using System;
using System.IO;
using Common.Tokenization;
using Common.Tokens;

namespace Common.Data
{
  public class SqlSchemaObjectReader
  {
    public SqlSchemaObject Read(Stream stream)
    {
      var cf = new TokenReader();
      var sotype = SqlSchemaObjectType.none;
      string sqltail = null;
      string oname = null;

      // States: 0 start of file, 1 comments until 'create', 2 object type or 'or', 3 object name,
      // 4 capture the tail, 5 expect 'alter'.
      int state = 0;

      var srx = new StreamReader(stream);
      var input = srx.ReadToEnd();
      foreach (var token in cf.Read(input))
      {
        switch (state)
        {
          // The first token must be StartOfFile; anything else is an error.
          case 0:
            // expects: header (skip comments)
            if (token is StartOfFile)
              state = 1;
            else throw new SqlSchemaException($"E2283-09: SQL schema object reader unexpected token {token}.");
            break;

          case 1:
            // expects: header content
            if (token is Identifier)
            {
              if (token.Match("create"))
                state = 2;
              else throw new SqlSchemaException($"E2283-10: SQL schema object reader expected 'create'.");
            }
            else
            if (token is Comment)
            {
              // ignore
            }
            else throw new SqlSchemaException($"E2283-11: SQL schema object reader unexpected token {token}.");
            break;

          case 2:
            // expects: object-type
            if (token is Identifier)
            {
              // Set before the keyword check so each type keyword moves on to the name; 'or'
              // overrides it with 5.
              state = 3;

              if (token.Match("table"))
                sotype = SqlSchemaObjectType.table;
              else if (token.Match("procedure"))
                sotype = SqlSchemaObjectType.procedure;
              else if (token.Match("function"))
                sotype = SqlSchemaObjectType.function;
              else if (token.Match("view"))
                sotype = SqlSchemaObjectType.view;
              else if (token.Match("or"))
                state = 5;
              else
                throw new NotSupportedException(
                  $"E3756-14: SQL schema object-type {token.Value.Quote()} was not supported.");
            }
            else
              throw new SqlSchemaException($"E2283-12: SQL schema object reader unexpected token {token}.");
            break;

          case 3:
            // expects: object-name
            if (token is Identifier)
            {
              oname = token.Value;
              state = 4;
            }
            else
              throw new SqlSchemaException($"E2283-13: SQL schema object reader unexpected token {token}.");
            break;

          case 4:
            // rest is assumed to be the object definition
            sqltail = input.Substring(token.Location.StartPosition);
            break;

          // Trace for "create or alter procedure p ...": create 1→2, or 2→5, alter 5→2, procedure
          // 2→3 with type procedure, p 3→4, and the next token starts the tail.
          case 5:
            if (token.Match("alter"))
              state = 2;
            else
              throw new SqlSchemaException(
                $"E4655-02: SQL schema unexpected token {token.Value.Quote()}, expected 'alter'.");
            break;
        }

        // If the tokens run out first, the type or name passed on stays none or null and the
        // SqlSchemaObject constructor throws for it.
        if (sqltail != null) break;
      }

      return new SqlSchemaObject(sotype, oname, sqltail);
    }

    /// <summary>
    /// Wraps the bytes from ToUTF8 in a MemoryStream and parses them like a file.
    /// </summary>
    public SqlSchemaObject Read(string sqltext)
    {
      return Read(new MemoryStream(sqltext.ToUTF8()));
    }
  }
}
