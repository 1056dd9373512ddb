/*
 * Rewrites the Windows hosts file so that one named section, marked by BEGIN and END comment
 * lines, holds exactly the given host-to-address map, while every line outside that section is
 * left as it was. UpdateSection copies the file line by line into a temporary file. It either
 * replaces the old section in place or appends a new one at the end. It then swaps the temporary
 * file in with File.Replace and keeps the previous file as a backup.
 */
namespace Communication.Client.DNS
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Net;
	using Common;
	using Communication.Interfaces.DNS.Serialization;

	// ---------------------------------------------------------------------------
	public class HostsFileManipulator
	{
		public string SectionName { get; }

		public HostsFileManipulator(string sectionname = null)
		{
			// A null argument falls back to a fixed default name, which is used to build both
			// marker lines.
			SectionName = sectionname ?? "QUASADEX";
		}
		public void UpdateSection(IReadOnlyDictionary<string, IPAddress> hosts)
		{
			// inflag is true while the lines of the old section are being skipped. seenonce
			// records that a BEGIN marker was met, so a second BEGIN throws instead of writing the
			// section twice.
			var inflag = false;
			var seenonce = false;

			var basedir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "system32", "drivers", "etc");
			var filepath = Path.Combine(basedir, "hosts");
			var tempfile = Path.Combine(basedir, "__hosts.update");
			var backfile = Path.Combine(basedir, "hosts.bak");

			using (var reader = new StreamReader(filepath))
			using (var writer = new StreamWriter(tempfile))
			{

				string line;
				while ((line = reader.ReadLine()) != null)
				{
					if (line.StartsWith("#"))
					{
						if (!inflag && line.StartsWith("# " + SectionName + " BEGIN"))
						{
							if (seenonce)
							{
								throw new InvalidOperationException("E2409-14: hosts file section malformed.");
							}
							inflag = true;
							seenonce = true;
							// The new entries take the place of the old BEGIN line, and the old
							// lines up to the END marker are dropped.
							WriteSection(writer, hosts);
							continue;
						}

						if (inflag && line.StartsWith("# "+SectionName+" END"))
						{
							inflag = false;
							continue;
						}
					}

					if (!inflag)
					{
						writer.WriteLine(line);
					}
				}

				// When the file has no existing section, the new one is appended after the last
				// original line.
				if (!seenonce)
				{
					WriteSection(writer, hosts);
				}
			}

			// Removes any earlier backup; File.Replace then moves the current hosts file to that
			// name and moves the temporary file into its place.
			File.Delete(backfile);
			File.Replace(tempfile, filepath, backfile);

			Common.Log.CreateDebug()
				.WithHeader("M2437-11: JALRARIO network configuration HOSTS file updated {0} item(s).", hosts.Count)
				.WithData(hosts.Select(e => e.Key +" "+ e.Value?.ToString()).ToSeparatorList("\n"))
				.Submit()
				;
		}

		private void WriteSection(StreamWriter writer, IReadOnlyDictionary<string, IPAddress> hosts)
		{
			writer.WriteLine("# " + SectionName + " BEGIN");

			foreach (var e in hosts)
			{
				writer.WriteLine(e.Value?.ToString() + " " + e.Key);
			}

			writer.WriteLine("# " + SectionName + " END");
		}

	}
}
