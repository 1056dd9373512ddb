/*
 * Clear command collecting parsed labels in Actions and test filters in Filters, both lists
 * created empty at construction.
 */
using System.Collections.Generic;
using Common;
using QUASADEX.Commands.Testing.Results;
using QUASADEX.Commands.Testing.Abstract;

namespace QUASADEX.Commands.Testing
	{
	[ SyntaxSpecification (
		"\r\n" +
		"        {\r\n" +
		"            LabelSyntax . AddAction($) .\r\n" +
		"        }\r\n" +
		"    ") ]
	
	public class TestClearCommand : TestCommand, ICommandBase, ICommandWithResult
		{
		public List<object> Actions = new List <object> ();
		public List<TestFilter> Filters = new List <TestFilter> ();

		/// <summary>
		/// Named in the grammar; each parsed label becomes one entry, and duplicates are kept.
		/// </summary>
		void AddAction (object action)
			{
			Actions.Add (action);
			}
		
		void AddFilter (TestFilter argument)
			=> Filters.Add (argument);
		}
	}
