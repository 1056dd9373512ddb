/*
 * Reads a plain-text group manifest into a membership table, one line at a time. Each line is
 * tokenized and file delimiters are removed. A two-state loop then takes the first token as the
 * identity reference and each later general-string token as a role of that identity. Content of
 * any other type raises NotSupportedException. The table is created once per parser and returned
 * by every Parse call, so parsing twice with the same instance adds both manifests to one table.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Common;
using Common.Tokenization;
using Common.Tokens;

using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Identity.Elements;

using QUASADEX.Interfaces;

using QUASADEX.ContentTypes.Text;

using QUASADEX.Commands;

using QUASADEX.Identity.Abstract;
using QUASADEX.Operations;

namespace QUASADEX.Identity.Groups
{
	/// <remarks>
	/// Group-Manifest supports one identity-reference per line. The identity 
	/// reference is either a fingerprint key 'A-Z2-7' (derives $keyid), 
	/// an email or any (dotted or path) string (considered a $qualifiedname). 
	/// </remarks>
	internal class GroupManifestParser : StandardOperation
	{
		#region Properties
		protected IMembershipTable Table { get { return _result; } }
		#endregion

		#region Fields
		private readonly MembershipTable _result;
		#endregion

		#region Constructors
		public GroupManifestParser(IExecutionContext ec, OperationJournalWriter journal = null) : base(ec, journal)
		{
			_result = new MembershipTable();
		}
		#endregion

		#region Methods
		protected void Trace(string message) { Log.Debug(@"[{0,-30}] {1}", this, message); }

		public IMembershipTable Parse(ContentSpecifier content)
		{
			if (content.ContentType is PlainTextContentType)
			{
				ParseText(ContentConverter.ConvertToString(EC, content));
			}
			else
			{
				throw new NotSupportedException(@"E3184-20: group manifest parser content-type [" + content.ContentType + "].");
			}

			return Table;
		}

		private void ParseText(string argument)
		{
			var tokenizer = new TokenReader();

			using (var reader = new System.IO.StringReader(argument))
			{
				string line;
				while (null != (line = reader.ReadLine()))
				{
					IIdentityReference current = null;
					var state = 0;
					// One tokenizer is reused for every line. State and the current identity are
					// reset for each line, so roles never carry over to the next line.
					var tokens = new Queue<Token>(tokenizer.Read(line).Where(t => !(t is FileDelimiter)));

					while (0 < tokens.Count)
					{
						var token = tokens.Dequeue();

						// State-0 | One identity-reference per non-empty, non-comment line
						if (0 == state)
						{
							// A line that begins with '#' or ';' is a comment and is skipped
							// whole.
							if (token is Sharp || token is Semicolon)
								break;

							// The base32 check runs before the token-type checks, so a token that
							// passes it is always taken as a key id.
							if (NameValidation.ValidateBase32Identifier(token.Value))
							{
								current = new IdentityReference
								{
									KeyID = token.Value
								};
								state = 1;
							}
							else if (token is EmailAddress || token is DottedString || token is PathString)
							{
								current = new IdentityReference
								{
									QualifiedName = token.Value
								};
								state = 1;
							}
							else
							{
								// An unrecognized first token drops the whole line, including any
								// roles that follow it.
								Warning(@"W3184-22: group manifest token " + token.Value.Quote() + @" was not accepted, " + @"expected an identity-reference.");
								break;
							}

							// The identity is added even when no role follows, so a line holding
							// only a reference makes a member with an empty role set.
							if (null != current)
							{
								_result.AddMember(current);
								state = 1;
							}
						}

						// State-1 | Remaining text as roles to the current identity
						else if (1 == state)
						{
							// Tokens that are not general strings after the identity are ignored
							// and only traced.
							if (token is GeneralString)
							{
								_result.AddRole(current, token.Value);
							}
							else
							{
								Trace(@"token [" + token + "] was not used.");
							}
						}

						else
						{
							Trace(@"fail in state " + state + @".");
							break;
						}
					}
				}
			}
		}
		#endregion
	}
}
