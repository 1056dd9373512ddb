/*
 * Builds shell install commands for a named application from its manifest. The manifest is looked
 * up by identifier, first as files in the settings directory, then as embedded assembly resources
 * with the same candidate names. When debug is enabled, a debug-named candidate is tried first.
 * Read errors are collected and reported together, as an AggregateException, only when no
 * candidate yields a manifest. Names that fail identifier validation throw
 * NotImplementedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Common;

using DORLERIA.Configuration;
using DORLERIA.Manifest;

namespace DORLERIA.Shell
{
	class DORLERIAApplicationSetup
	{
		/// <summary>
		/// If true, the DORLERIA application is loaded from a debug manifest
		/// with the name application-«id»-debug.xml instead of application-«id».xml, if possible.
		/// </summary>
		public bool IsDebugEnabled { get; set; }
		public DORLERIAApplicationSetup(bool appdebug = false)
		{
			this.IsDebugEnabled = appdebug;
		}
		public IEnumerable<String> GetInstallCommands(String application)
		{
			 
			var commands = new List<String>();
			var manifest = LoadApplicationManifest(application);
			// A single mount command is produced; application "docs" gives "mount <CollectionURI>
			// -a -w- -f application/docs".
			commands.Add(
				"mount " +
				manifest.CollectionURI +
				" -a -w- -f application/" + application);
			return commands;
		}

		private IPublicationManifestTemplate LoadApplicationManifest(string application)
		{
			IPublicationManifestTemplate manifest;
			if (Common.NameValidation.ValidateIdentifier(application))
			{
				manifest = this.LoadApplicationManifestByID(application);
			}
			else
			{
				throw new System.NotImplementedException("R4809-03: TODO: read application manifest from " + application + ".");
			}
			return manifest;
		}
		private IPublicationManifestTemplate LoadApplicationManifestByID(string application)
		{
			Stream reader;
			var candidates = new List<String>();
			var errors = new List<Exception>();
			IPublicationManifestTemplate manifest = null;
			string pathname = null;

			// The debug candidate is listed first, so it wins whenever both it and the normal
			// manifest can be read.
			if (IsDebugEnabled)
			{
				candidates.Add("application-" + application + "-debug.xml");
			}
			candidates.Add("application-" + application + ".xml");

			foreach (String candidate in candidates)
			{
				pathname = System.IO.Path.Combine(DORLERIAConfiguration.SettingsDirectory, candidate);
				if (File.Exists(pathname))
				{
					try
					{
						using (var stream = File.OpenRead(pathname))
						{
							reader = stream;
							manifest = XmlManifestFactory.Read(reader);
							// The loop stops at the first manifest that parses, and the using
							// block closes the file.
							break;
						}
					}
					catch (Exception x)
					{
						x = new System.ApplicationException("E4809-06: application manifest reading error " +
							pathname.Quote() + ", ignored.", x);
						errors.Add(x);
					}
				}
			}
			// The resource fallback runs only when no settings file parsed, which is checked at
			// the start of each iteration.
			foreach (String candidate in candidates)
			{
				if (manifest != null) break;
				// Here pathname holds just the resource name, so the log and error messages name
				// the resource.
				pathname = candidate;
				try
				{
					using (reader = this.GetType().Assembly.GetResourceStream(candidate))
					{
						manifest = XmlManifestFactory.Read(reader);
						break;
					}
				}
				catch (Exception x)
				{
					x = new System.ApplicationException("E4809-06: application manifest resourceacquisition error " +
						pathname.Quote() + ", ignored.", x);
					errors.Add(x);
				}
			}
			if (manifest != null)
			{
				Common.Log.CreateDebug().WithHeader($"M4809-07: DORLERIA application {application.Quote()} manifest found in {pathname.Quote()}:")
					.WithData(manifest.ToDebugString())
					.Submit();
			}
			else
			{
				// Only attempts that failed are in errors; candidates absent from the settings
				// directory add nothing.
				throw new AggregateException("E4809-09: DORLERIA application " + application.Quote() + " not found.", errors);
			}
			return manifest;
		}
	}
}
