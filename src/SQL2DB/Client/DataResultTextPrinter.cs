/*
 * Renders every result set of a reader as fixed-width, pipe-separated text rows, with each set
 * followed by its row count. The return value is the total row count across all sets.
 * PrintCommandResults executes the command, builds the whole text and hands it to the overridable
 * OutputRecord in one piece.
 */
using System;
using System.Data;
using System.Text;

using Common;

namespace SQL2DB.Client
{
	public class DataResultTextPrinter
	{
		private class ColumnLayout
		{
			public bool RightAlign;
			public int Width;
		}

		public int PrintCommandResults(IDbCommand cmd)
		{
			int records;

			var sb = new StringBuilder();
			records = CommandResultsToString(sb, cmd);
			OutputRecord(sb.ToString());

			return records;
		}

		public int CommandResultsToString(StringBuilder sb, IDbCommand cmd)
		{
			using (IDataReader reader = cmd.ExecuteReader())
			{
				return CommandResultsToString(sb, reader);
			}
		}

		public int CommandResultsToString(StringBuilder sb, IDataReader reader)
		{
			int records = 0;

			do
			{
				int localrec = 0;
				bool isfirst = true;
				ColumnLayout[] layout = null;
				int columncount = -1;
				while (reader.Read())
				{
					if (isfirst)
					{
						isfirst = false;
						// The layout comes from the first row, so an empty result set prints only
						// its "0 row(s)" line. Column names are read but not printed.
						columncount = reader.FieldCount;
						layout = new ColumnLayout[columncount];
						for (int i = 0; i < columncount; i++)
						{
							var t = reader.GetFieldType(i);
							var name = reader.GetName(i);
							var layoutentry = layout[i] = new ColumnLayout();
							// Integers get 7 right-aligned characters, DateTime 27 (room for the
							// round-trip "O" format), strings 24 and anything else 32.
							if (t == typeof(int) || t == typeof(Int64))
							{
								layoutentry.RightAlign = true;
								layoutentry.Width = 7;
							}
							else if (t == typeof(DateTime))
							{
								layoutentry.Width = 27;
							}
							else if (t == typeof(string))
							{
								layoutentry.Width = 24;
							}
							else
							{
								// something else
								layoutentry.Width = 32;
							}
						}
					}


					for (int i = 0; i < reader.FieldCount; i++)
					{
						object o = reader.GetValue(i);
						var l = layout[i];

						string s;
						s = "NULL";
						// "NULL" is printed only when GetValue returns a null reference. Other
						// values are converted to text first.
						if (null != o)
						{
							switch (o)
							{
								case byte[] b:
									s = b.ToHex();
									break;

								case DateTime t:
									s = t.ToString("O");
									break;

								default:
									s = o.ToString();
									break;
							}

							if (l.Width < s.Length)
							{
								// Over-long text is cut to exactly the width. For example, a
								// 30-character string in a 24-wide column keeps 21 characters plus
								// "...".
								s = s.Substring(0, l.Width - 3) + "...";
							}
						}

						if (l.RightAlign)
						{
							s = s.PadLeft(l.Width);
						}
						else
						{
							s = s.PadRight(l.Width);
						}

						sb.Append("|");
						sb.Append(s);
					}
					sb.AppendFormat("|\n");
					records++;
					localrec++;
				}

				// Produces, for example, "\n3 row(s)\n\n" after each set, including empty ones.
				sb.AppendFormat("\n{0} row(s)\n\n", localrec);
				isfirst = true;
			} while (reader.NextResult());

			return records;
		}

		protected virtual void OutputRecord(string line) => Log.Debug("{0}", line);
	}
}
