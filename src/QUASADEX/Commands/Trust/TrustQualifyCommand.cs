/*
 * Qualify command pairing a Subject with an intent list, filled either by the grammar or by the
 * params constructor.
 */
using System.Collections.Generic;
using Common;

namespace QUASADEX.Commands.Trust
	{

	[ SyntaxSpecification (
		"\r\n" +
		"        IdentitySpecifier . Subject = $ . \r\n" +
		"        {\r\n" +
		"            Intent . AddIntent($) .\r\n" +
		"        |\r\n" +
		"            AS identifier-with-suffix . Principal = Translate($) .\r\n" +
		"        }\r\n" +
		"    ") ]
	public class TrustQualifyCommand : TrustCommand, ICommandBase, ICommandWithResult
		{
		public object Actor;
		public object Subject;
		public object Context;
		public List<object> Intents = new List<object> ();

		public TrustQualifyCommand ()
			{
			}

		/// <summary>
		/// Copies intents in order: new TrustQualifyCommand(s, a, b) gives Intents [a, b], passing
		/// no intents gives an empty list, and an explicit null array makes AddRange throw.
		/// </summary>
		public TrustQualifyCommand (object subject, params object[] intents)
			{
			Subject = subject;
			Intents.AddRange (intents);
			}

		void AddIntent (object argument)
			=> Intents.Add (argument);
		}
	}
