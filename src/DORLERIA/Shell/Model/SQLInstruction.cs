/*
 * Parses and runs the "sql" shell command. It runs a SQL statement, given inline or read from a
 * script file, against a collection whose IO layer exposes a database connection. Parse walks the
 * tokens as a small state machine: option flags make the next token a path, and every other token
 * is collected as command text. Execute opens the target collection (by default "@"), gets the
 * statement and its echo label from GetCommandText, prepares it, and prints the label followed by
 * the results as text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Common;
using DORLERIA.Shell.Abstract;
using DORLERIA.Shell.Attributes;
using DORLERIA.Database;
using Common.Data;
using SQL2DB.Client;
using System.Text;

namespace DORLERIA.Shell.Model;

[CommandName("sql")]
internal class SQLInstruction : Abstract.InstructionModel
{
    public string       ? CommandText { get; set; }
    public PathSpecModel? Path         { get; set; }
    public PathSpecModel? ScriptPath   { get; set; }

    public static SQLInstruction Parse(IEnumerable<string> tokens)
    {
        // State 0 reads options and words. State 1 takes the next token as the script path, and
        // state 2 takes it as the collection path. Both path states then return to 0.
        var position = 0;
        var result   = new SQLInstruction();
		var segments	 = new List<string>();
		// Set by -l or -lf and passed to the next PathSpecModel built. Only the script-path branch
		// resets it, so a flag given before -c also carries over to a later -f path.
		var logging		 = false;

		foreach (var token in tokens)
        {
			switch (position)
			{
				case 0:

						switch (token)
						{
							case "-c":
							
								position = 2;

								break;

							case "-f":

								position = 1;
								
								break;

							case "-lf":

								logging  = true;
								position = 1;

								break;

							case "-l":
								
								logging  = true;

								break;

							default:

								segments.Add(token);

								break;
						}

						break;

					case 1:

						result.ScriptPath = new(token, logging);
						logging   = false;
						position  = 0;

						break;

					case 2:

						result.Path = new(token, logging);
						position = 0;

						break;
				}
        }

		// Null rather than an empty string when no words were given, which lets GetCommandText
		// tell "no inline text" apart from text.
		result.CommandText = segments.Any() ? segments.ToSeparatorList(" ") : null;

		return result;
	}

	public SQLInstruction()
	{
		// Default collection path "@", which a -c argument replaces.
		Path = new("@", false);
	}

	public override void Execute(IInstructionContext ic)
	{
		if (ic.Collections.OpenCollection(Path.Segments, false) is not { } entry)
			throw new FileNotFoundException("E4582-08: collection not found.");

		// A missing collection throws, but a collection without database support only raises a
		// warning and runs nothing.
		if (entry.FS.IO is INamespaceWithDatabase fs)
		{
				using var command = new DbCommandContext(fs.GetConnection(), true);

				// cmd is the text that is run. sql is the echo label: the statement itself, or the
				// script path when -f was used.
				var (cmd, sql)    = GetCommandText(ic);
				var sb			  = new StringBuilder();

				command.PrepareSQL(cmd);

				// All results are written into sb first, so the echo line and the results are
				// printed together after execution.
				new DataResultTextPrinter().CommandResultsToString(sb, command.Command);

				ic.Print($"-- {sql}", LogSeverity.Notice);
				ic.Print(sb.ToString(), LogSeverity.Notice);
		}
		else
			Warning(true, $"W4350-17: collection {Path.PathString.Quote()} does not support SQL.");
	}

	/// <summary>
	/// Inline text and -f are mutually exclusive, and giving neither is also an error. A script
	/// file is read in full as one command.
	/// </summary>
	private ( string , string ) GetCommandText(IInstructionContext ic)
	{
		string cmd;
		string sql;

		if (ScriptPath != null)
		{
			if (CommandText is not null)
				throw new ArgumentException("E4968-10: cannot use both command text and file.");

			using var sr = new StreamReader(ic.OpenFile(ScriptPath, FileMode.Open, FileAccess.Read));	

			cmd = sr.ReadToEnd();
			sql = ScriptPath.PathString;
		}
		else
		if (CommandText is not null)
		{
			cmd = CommandText;
			sql = CommandText;
		}
		else
			throw new ArgumentException("E4968-09: command text was not specified.");

		return (cmd, sql);
	}
}
