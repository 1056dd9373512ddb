/*
 * Runs an interactive console setup of a repository configuration as an event-driven state
 * machine: the handlers registered in the constructor react to queued events, and entering a state
 * (OnEnterState) starts the matching prompt or background job, whose result comes back as another
 * queued event. Detection loads the stored parameters, and missing ones are asked in the order of
 * InputStateTypes and tracked in InputCompleted. After that the configuration is saved, the
 * repository certificate is checked or created, and the configuration is validated. An existing
 * complete configuration instead leads to a menu for editing, certificate renewal, printing,
 * validation, a dry run and manifest publication, and callers of Start wait in _runwaiters until
 * Completed, Cancelled or Failed is entered.
 */
using DORLERIA;
using DORLERIA.Repositories;
using DORLERIA.Repositories.Data;
using DORLERIA.Shell;
using DORLERIA.Shell.Abstract;
using DORLERIA.Shell.Data;
using DORLERIA.Shell.Model;
using DORLERIA.Manifest;
using DRATAVEL.Setup.Actions;
using Common;
using Common.Shell;
using Common.Stateful;
using Security;
using Security.Context;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Reflection;

using System.IO;
using DORLERIA.Security.Data;
using DORLERIA.Security;
using DRATAVEL.Setup.Data;
using DRATAVEL.Setup.Abstract;
using DRATAVEL.Security;
using DRATAVEL.Diagnostics;
using DORLERIA.Messages;
using DRATAVEL.Setup.Actions.TCPSessionRecovery;

namespace DRATAVEL.Setup
{
	internal class AONCUBERepositoryConfigurator : ConfiguratorBase
	{
		/// <summary>
		/// Holds the StartEvents of callers of Start while the machine is in a Running state;
		/// OnEnterState completes it normally, with OperationCanceledException, or with the failure
		/// error.
		/// </summary>
		private readonly WaitableEventQueue<StartEvent> _runwaiters;

		/// <summary>
		/// Built on first use by ValidateDryRunner, so WorkingDirectory and the configuration file
		/// name are read once, at that moment, and later changes do not reach the runner.
		/// </summary>
		private readonly Lazy<CUBE4992DryRunner> _dryrunner;

		private CUBE4992DryRunner DryRunner => _dryrunner.Value;

		/// <summary>
		/// The order here is the prompt order: GetPendingInput returns the first type not yet in
		/// InputCompleted. Each type needs a parameterless constructor for
		/// Activator.CreateInstance, and ReadParameter reads the member of P with the same name.
		/// </summary>
		static private readonly Type[] InputStateTypes = new Type[]
		{
			typeof(HostName),
			typeof(RepositoryDisplayName),
			typeof(DatabaseCatalogName),
			typeof(DatabaseProvider),
			typeof(DataDirectory),
			typeof(RepositoryLocalIPAddress),
			typeof(VoucherCodeDefault),
			typeof(ServiceName)
		};

		/// <summary>
		/// Input state types the user has settled in this session; clearing it (menu choice 2)
		/// makes every parameter pending again.
		/// </summary>
		private HashSet<Type> InputCompleted { get; }

		public bool IsCertificatePresent => Credential != null;

		private TimerScheduler Timers => TimerScheduler.Instance;

		public AONCUBERepositoryConfigurator()
		{
			_runwaiters = new WaitableEventQueue<StartEvent>();

			_dryrunner = new Lazy<CUBE4992DryRunner>(ValidateDryRunner);

			InputCompleted = new HashSet<Type>();

			// Each event type gets one handler; handlers run as events are dequeued, so background
			// tasks and prompt continuations never change state directly and only queue events.
			AddHandler<StartEvent>(ProcessStart);
			AddHandler<ErrorEvent>(ProcessError);
			AddHandler<CancelEvent>(ProcessCancel);

			AddHandler<ConfigurationLoadedEvent>(ProcessConfigurationLoaded);
			AddHandler<ConfigurationSavedEvent>(ProcessConfigurationSaved);
			AddHandler<ConfigurationValidatedEvent>(ProcessConfigurationValidated);

			AddHandler<CertificateStatusEvent>(ProcessCertificateStatus);
			AddHandler<CertificateRequestEvent>(ProcessCertificateRequest);
			AddHandler<CertificateCreatedEvent>(ProcessCertificateCreated);
			AddHandler<CertificateFailedEvent>(ProcessCertificateFailed);
			AddHandler<RevertFromNestedEvent>(ProcessRevertFromNested);

			AddHandler<DryRunExitedEvent>(ProcessDryRunExited);

			AddHandler<InputLineEvent>(ProcessInputLine);
		}

		protected bool ShowCA => false;

		protected bool ShowManifest => true;

		protected override bool ShowState => 
			ClassTrace.IsTraceEnabled(typeof(DRATAVELConfiguratorStateTraceFlag));

		/// <summary>
		/// Configures a child process that runs the entry assembly's executable against the current
		/// configuration file, with its output shown.
		/// </summary>
		private CUBE4992DryRunner ValidateDryRunner()
		{
			string location;
			CUBE4992DryRunner runner;
			List<string> arguments;

			arguments = new List<string>();

			runner = new CUBE4992DryRunner();
			runner.WorkingDirectory = WorkingDirectory;

			// The entry assembly's location is forced to an .exe extension, so the runner starts
			// the executable and not the assembly file.
			location = Assembly.GetEntryAssembly().Location;
			location = Path.ChangeExtension(location, ".exe");

			arguments.Add("-v");
			// The path is quoted so that spaces survive; for a file at C:\a b\c.json the joined
			// arguments read -v -c "C:\a b\c.json" run.
			arguments.Add("-c \"" + GetConfigurationFileName() + "\"");
			arguments.Add("run");

			runner.FileName = location;
			runner.Arguments = arguments.ToSeparatorList(" ");
			runner.ShowOutput = true;

			// Process exit becomes a DryRunExitedEvent, which is what moves DryRun and
			// ManifestInstall states on.
			runner.OnExited += OnDryRunExited;

			Trace(true, "M4993-12: using dry runner configuration:\n" + new
			{
				runner.WorkingDirectory, 
				runner.FileName,
				runner.Arguments
			}.ToDebugString());

			return runner;
		}

		/// <summary>
		/// The returned task is the StartEvent's own: ProcessStart either completes it at once or
		/// parks it in _runwaiters until a terminal state is entered.
		/// </summary>
		public override Task Start()
		{
			return QueueEvent(new StartEvent()).Task;
		}

		/// <summary>
		/// Every state change lands here, and the state type alone decides what starts: a console
		/// prompt, a background task or completion of the waiters. States not listed, such as
		/// Validation and CertificateRequesting, start nothing.
		/// </summary>
		protected override void OnEnterState(StatefulObject.StateBase snew)
		{
			base.OnEnterState(snew);

			if (State is Detection)
			{
				// Detection runs off the event thread, so reading the configuration does not block
				// event processing.
				Task.Factory.StartNew(ConfigurationDetect);
			}
			else if (State is ShouldInput shouldinput)
			{
				// Shows the current value of the parameter that ShouldInput wraps, read by
				// reflection through ReadParameter.
				StartInputLine($"M4985-15: parameter [{shouldinput.Next}] value {ReadParameter(shouldinput.Next).Quote()} modify (y|N)? ");
			}

			else if (State is HostName)
			{
				StartInputLine($"{ParameterGetLabel(P.HostName)}> ", "U4734-12: Qualified Repository Name");
			}
			else if (State is RepositoryDisplayName)
			{
				// With no display name stored yet, the host name is offered as the default,
				// matching the default AcceptRepositoryDisplayName applies.
				StartInputLine($"{ParameterGetLabel(P.RepositoryDisplayName ?? P.HostName)}> ", "U4993-11: Repository Display Name");
			}
			else if (State is DatabaseCatalogName)
			{
				StartInputLine($"{ParameterGetLabel(P.DatabaseCatalogName)}> ", "U4737-11: Database Catalog Name");
			}
			else if (State is DatabaseProvider)
			{
				// Only the choices accepted by AcceptDatabaseProvider move on; any other answer
				// warns and asks again.
				StartInputLine($"{ParameterGetLabel(P.DatabaseProvider)}> ", "U4831-10: Database Provider", new[]
				{
					" 1) Microsoft SQL Server",
					" 2) SQL2DB",
					" 3) PostgreSQL"
				});
			}
			else if (State is DataDirectory)
			{
				StartInputLine($"{ParameterGetLabel(P.DataDirectory)}> ", "U4734-09: Data Directory");
			}
			else if (State is RepositoryLocalIPAddress)
			{
				StartInputLine($"{ParameterGetLabel(P.RepositoryLocalIPAddress)}> ", "U4735-14: CUBE Repository Local IP Address");
			}
			else if (State is VoucherCodeDefault)
			{
				StartInputLine($"{ParameterGetLabel(P.VoucherCodeDefault)}> ", "U4993-22: Default Voucher Code");
			}
			else if (State is ServerCertificate certificate)
			{
				StartInputLine($"[ServerCertificate]: ");
			}
			else if (State is ServiceName name)
			{
				StartInputLine($"{ParameterGetLabel(P.ServiceName)}> ", "U4980-03: ServiceName");
			}

			else if (State is SaveConfiguration)
			{
				// Saving completes through ConfigurationSavedEvent, which goes on to certificate
				// checking.
				ConfigurationWrite();
			}
			else if (State is CertificateChecking)
			{
				// CertificateCheck runs synchronously on the event thread and reports through a
				// queued CertificateStatusEvent.
				CertificateCheck();
			}
			else if (State is CertificateMenu)
			{
				StartInputLine(null, "U4735-19: Repository Certificate", new[]
				{
					" 1) Generate Local Certificate",
					" 2) Request CUBE256 Repository Certificate",
					"",
					" M) Main Menu",
					" Q) Quit",
				});
			}
			else if (State is AskWantEdit)
			{
				// A blank or unrecognised answer counts as choice 1, because the handler's switch
				// puts "1" and default together.
				StartInputLine(
					"Enter choice [1]> ",
					"M4985-23: Configuration exists, choose what to do:",
					new[]
					{
						" 1) Keep configuration",
						" 2) Modify configuration",
						" 3) Renew repository certificate",
						" 4) View configuration",
						" 5) Check configuration",
						"",
						" R) Dry Run",
						" M) Manifest Validation",
						"",
						" Q) Quit without saving",
					});
			}

			else if (State is ConfigurationPrint)
			{
				ConfigurationSummary();
			}
			else if (State is ConfigurationValidating)
			{
				// Validation runs on a background task; its result arrives as
				// ConfigurationValidatedEvent.
				Task.Factory.StartNew(ConfigurationValidate);
			}
			else if (State is ManifestInstall)
			{
				// Action 1 publishes the manifest (and the default voucher, when one is set) while
				// the dry runner is up.
				DryRunStart(1);
			}
			else if (State is DryRun)
			{
				// Action 0 only starts and then stops the runner.
				DryRunStart(0);
			}
			else if (State is Completed)
			{
				// Completing the waiters here is the only way the Start tasks finish after
				// detection began.
				_runwaiters.Complete();
			}
			else if (State is Cancelled)
			{
				_runwaiters.Complete(new OperationCanceledException());
			}
			else if (State is Failed failed)
			{
				_runwaiters.Complete(failed.Error);
			}
		}

		/// <summary>
		/// The prompt is asynchronous; its continuation turns the result into an event, so the
		/// answer is handled in the event order like any other input.
		/// </summary>
		private void StartInputLine(string label, string header = null, string[] options = null)
		{
			var parameters = new InteractiveConsoleHelper.InputParameters();
			parameters.Label = label;
			parameters.Header = header;
			parameters.Options = options;

			ConsoleHelper
				.InputRequest(parameters)
				.ContinueWith(t =>
				{
					var exception = t.Exception;

					if (exception != null)
					{
						QueueEvent(new ErrorEvent(exception));
					}
					else if (t.Result is InteractiveConsoleHelper.InputResult input)
					{
						// A missing text becomes "", so handlers can call Trim and ToLower on
						// e.Text without a null check.
						QueueEvent(new InputLineEvent(input.Text ?? "", input.WasCancelled));
					}
					else
					{
						// A result of any other type is treated as a failure and drives the
						// machine to Failed.
						QueueEvent(new ErrorEvent(new InvalidOperationException()));
					}
				});
		}

		/// <summary>
		/// Wraps a default in brackets for the prompt, e.g. "db1" gives "[db1]"; null gives an
		/// empty label.
		/// </summary>
		private string ParameterGetLabel(string value)
		{
			return value != null ? $"[{value}]" : "";
		}

		/// <summary>
		/// Uses the state's class name as the member name on P, so a HostName state reads
		/// P.HostName; the value is cast to string.
		/// </summary>
		private string ReadParameter(StateBase next)
		{
			string name = next.GetType().Name;
			Type type = P.GetType();
			var member = type.GetDataMember(name);
			return (string)member.GetValue(P);
		}

		/// <summary>
		/// A first Start moves Initial to Detection, which is a Running state, so the same event is
		/// then queued and waits for the end of the run. A Start issued after Completed, Cancelled
		/// or Failed is completed at once.
		/// </summary>
		private void ProcessStart(StartEvent e)
		{
			bool queued = false;

			if (State is Initial)
			{
				SetState(new Detection());
			}

			if (State is Running)
			{
				queued = _runwaiters.Enqueue(e);
			}

			// Enqueue may decline the event; completing it here keeps the caller from waiting on a
			// queue that will not complete it.
			if (!queued)
			{
				e.Complete();
			}
		}

		/// <summary>
		/// Only the first error is kept; later errors while already Failed are reported as
		/// unhandled and do not replace the error given to the waiters.
		/// </summary>
		private void ProcessError(ErrorEvent e)
		{
			if (!(State is Failed))
			{
				SetState(new Failed(e.Error));
			}
			else
			{
				ReportUnhandledEvent(e);
			}
		}

		private void ProcessCancel(CancelEvent e)
		{

		}

		/// <summary>
		/// Parameters are accepted only during Detection; in any other state the exception below is
		/// turned into an ErrorEvent, ending in Failed.
		/// </summary>
		private void ProcessConfigurationLoaded(ConfigurationLoadedEvent e)
		{
			try
			{
				if (State is Detection)
				{
					ParametersCapture(e.P);

					// A complete stored configuration skips prompting: the certificate is checked
					// first and the edit menu follows. Otherwise prompting starts at the first
					// pending parameter.
					if (e.IsPresent)
					{
						if (ParametersAreComplete())
						{
							SetState(new CertificateChecking(new AskWantEdit()));
						}
						else
						{
							DoTheNextThing();
						}
					}
					else
					{
						DoTheNextThing();
					}
				}
				else
				{
					throw new InvalidOperationException($"E4985-10: parameters not expected in state [{State}].");
				}
			}
			catch (Exception ex)
			{
				ex = ex.PruneToSignificant();
				QueueEvent(new ErrorEvent(ex));
			}
		}

		private void ProcessInputLine(InputLineEvent e)
		{
			try
			{
				// A cancelled prompt ends the run whatever the current state is.
				if (e.WasCancelled)
				{
					SetState(new Cancelled());
				}
				else if (State is ShouldInput queryinput)
				{
					// Only an exact lowercase "y" opens the parameter for editing; anything else
					// keeps the value, marks it done and moves on.
					if (e.Text.Equals("y"))
					{
						SetState(queryinput.Next);
					}
					else
					{
						InputDone(queryinput.Next);
						DoTheNextThing();
					}
				}

				else if (State is HostName)
				{
					AcceptHostName(e);
				}
				else if (State is RepositoryDisplayName)
				{
					AcceptRepositoryDisplayName(e);
				}
				else if (State is DatabaseCatalogName)
				{
					AcceptDatabaseCatalogName(e);
				}
				else if (State is DatabaseProvider)
				{
					AcceptDatabaseProvider(e);
				}
				else if (State is DataDirectory)
				{
					AcceptDataDirectory(e);
				}
				else if (State is RepositoryLocalIPAddress)
				{
					AcceptRepositoryLocalIPAddress(e);
				}
				else if (State is VoucherCodeDefault)
				{
					AcceptVoucherCodeDefault(e);
				}
				else if (State is ServiceName)
				{
					AcceptServiceName(e);
				}

				else if (State is CertificateMenu)
				{
					AcceptCertificateMenu(e);
				}
				else if (State is AskWantEdit)
				{
					// ToLower lets "R", "M" and "Q" work; "x" quits as well.
					switch (e.Text.ToLower())
					{
						// Keeping the configuration still validates it: success leads to
						// Completed, failure back to this menu.
						case "1":
						default:
							SetState(new ConfigurationValidating(new Completed()));
							break;

						case "2":
							// Forgetting every completed input makes DoTheNextThing prompt for all
							// parameters again, starting from HostName.
							InputCompleted.Clear();
							DoTheNextThing();
							break;

						case "3":
							SetState(new CertificateMenu());
							break;

						case "4":
							// The current AskWantEdit instance becomes Next, so when the nested
							// state reverts the menu is shown again.
							SetState(new ConfigurationPrint(State));
							break;

						case "5":
							// With AskWantEdit as Next, both a passing validation (via Next) and a
							// failing one (via the failure branch) come back to the menu.
							SetState(new ConfigurationValidating(State));
							break;

						case "r":
							SetState(new DryRun());
							break;

						case "m":
							SetState(new ManifestInstall(State));
							break;

						case "q":
						case "x":
							SetState(new Cancelled());
							break;
					}
				}
				else
				{
					throw new InvalidOperationException();
				}
			}
			catch (Exception ex)
			{
				QueueEvent(new ErrorEvent(ex));
			}
		}

		private void ProcessConfigurationSaved(ConfigurationSavedEvent e)
		{
			if (State is SaveConfiguration)
			{
				// A freshly saved configuration is certificate-checked and then validated; that
				// ConfigurationValidating has no Next, so success ends in Completed.
				SetState(new CertificateChecking(new ConfigurationValidating()));
			}
			else
			{
				ReportUnhandledEvent(e);
			}
		}

		private void ProcessConfigurationValidated(ConfigurationValidatedEvent e)
		{
			if (State is ConfigurationValidating validating)
			{
				if (e.IsSuccess)
				{
					// A null Next means the run is finished, so Completed is used.
					SetState(validating.Next ?? new Completed());
				}
				else
				{
					// A failed validation always returns to the edit menu, whatever Next was.
					SetState(new AskWantEdit());
				}
			}
			else
			{
				ReportUnhandledEvent(e);
			}
		}

		/// <summary>
		/// The loaded credential is stored even when null, which makes IsCertificatePresent false.
		/// </summary>
		private void ProcessCertificateStatus(CertificateStatusEvent e)
		{
			if (State is CertificateChecking checking)
			{
				CredentialSet(e.Credential);

				// AllowMenu is always true, so a missing certificate always opens the certificate
				// menu instead of continuing to Next.
				if (checking.AllowMenu && Credential == null)
				{
					SetState(new CertificateMenu());
				}
				else
				{
					SetState(checking.Next);
				}
			}
			else
			{
				ReportUnhandledEvent(e);
			}
		}

		private void ProcessCertificateRequest(CertificateRequestEvent e)
		{
			if (State is CertificateChecking)
			{
				SetState(new CertificateMenu());
			}
			else
			{
				ReportUnhandledEvent(e);
			}
		}

		private void ProcessCertificateCreated(CertificateCreatedEvent e)
		{
			if (State is CertificateRequesting)
			{
				// The configuration refers to the certificate by hash, so a later CertificateCheck
				// can load the new credential through P.RepositoryCertificate.
				P.RepositoryCertificate = $"certhash:{e.Security.GetCertHashString()}";
				ParametersSaveWhenModified();

				// The new certificate is checked again through the normal path before validation.
				SetState(new CertificateChecking(new ConfigurationValidating()));
			}
			else
			{
				ReportUnhandledEvent(e);
			}
		}

		/// <summary>
		/// Only the certificate-authority request raises this event; returning to the menu lets the
		/// user retry or choose a local certificate.
		/// </summary>
		private void ProcessCertificateFailed(CertificateFailedEvent e)
		{
			if (State is CertificateRequesting)
			{
				SetState(new CertificateMenu());
			}
			else
			{
				ReportUnhandledEvent(e);
			}
		}

		/// <summary>
		/// Leaves any nested state for the state it wraps, e.g. from ConfigurationPrint back to the
		/// AskWantEdit it was built with.
		/// </summary>
		private void ProcessRevertFromNested(RevertFromNestedEvent e)
		{
			if (State is NestedState nested)
			{
				SetState(nested.Next);
			}
			else
			{
				ReportUnhandledEvent(e);
			}
		}

		////////////////////////////////////////////////////////////////
		#region User Input Processing

		private void InputDone(StateBase next)
		{
			// Keyed by the state's runtime type, matching the entries in InputStateTypes that
			// GetPendingInput checks.
			InputCompleted.Add(next.GetType());
		}

		/// <summary>
		/// Walks InputStateTypes in order and returns a new instance of the first type not yet
		/// completed, or null once all are done. With HostName and RepositoryDisplayName completed,
		/// it returns a DatabaseCatalogName.
		/// </summary>
		private StateBase GetPendingInput()
		{
			StateBase result = null;

			foreach (Type type in InputStateTypes)
			{
				if (!InputCompleted.Contains(type))
				{
					result = (StateBase)Activator.CreateInstance(type);
					break;
				}
			}

			return result;
		}

		/// <summary>
		/// Surrounding whitespace is dropped, and a blank line means "keep the default": "  db1 "
		/// gives "db1", while "   " gives defval, which may itself be null.
		/// </summary>
		private string AcceptArgument(InputLineEvent e, string defval)
		{
			string arg;

			arg = e.Text.Trim();
			arg = arg.Length != 0 ? arg : defval;

			return arg;
		}

		/// <summary>
		/// Blank input falls to the default branch and generates a local certificate.
		/// </summary>
		private void AcceptCertificateMenu(InputLineEvent e)
		{
			string arg;
			Action task = null;

			arg = AcceptArgument(e, "");

			switch (arg.ToLower())
			{
				case "1":
				default:
					task = CertificateRequestLocal;
					break;

				case "2":
					task = CertificateRequestFromCA;
					break;

				case "q":
					SetState(new Cancelled());
					break;

				case "m":
					SetState(new AskWantEdit());
					break;
			}

			// The state moves to CertificateRequesting before the task starts, so the created or
			// failed event finds the state it expects.
			if (task != null)
			{
				SetState(new CertificateRequesting());
				Task.Factory.StartNew(task);
			}
		}

		/// <summary>
		/// Accept new hostname value or leave default.
		/// </summary>
		private void AcceptHostName(InputLineEvent e)
		{
			string arg;
			string text;

			// A blank line keeps the current host name; an invalid name is not marked done, so
			// DoTheNextThing asks for it again.
			arg = AcceptArgument(e, P.HostName);
			text = ValidateRepositoryName(arg);

			if (text != null)
			{
				P.HostName = text;
				InputDone(State);
			}
			else
			{
				Warning("W4985-12: repository name was not accepted; qualified DNS hostname required.");
			}

			DoTheNextThing();
		}

		private void AcceptRepositoryDisplayName(InputLineEvent e)
		{
			string arg;

			// The host name serves as the default display name when none is stored.
			arg = AcceptArgument(e, P.RepositoryDisplayName ?? P.HostName);

			if (NameValidation.ValidateDisplayName(arg))
			{
				P.RepositoryDisplayName = arg;
				InputDone(State);
			}
			else
			{
				Warning("W4993-12: repository display name was not accepted.");
			}

			DoTheNextThing();
		}

		private void AcceptDatabaseCatalogName(InputLineEvent e)
		{
			string arg;

			arg = AcceptArgument(e, P.DatabaseCatalogName);

			if (NameValidation.ValidateIdentifier(arg))
			{
				P.DatabaseCatalogName = arg;
				InputDone(State);
			}
			else
			{
				Warning("W4985-13: database catalog name must be an identifier.");
			}

			DoTheNextThing();
		}

		/// <summary>
		/// A blank answer with no stored address clears it and still counts as done; the address
		/// stays optional.
		/// </summary>
		private void AcceptRepositoryLocalIPAddress(InputLineEvent e)
		{
			string arg;
			IPAddress ip;

			arg = AcceptArgument(e, P.RepositoryLocalIPAddress);

			if (arg != null)
			{
				if (IPAddress.TryParse(arg, out ip))
				{
					// The parsed address is stored in the text form IPAddress.ToString produces,
					// e.g. "0:0:0:0:0:0:0:1" is saved as "::1".
					P.RepositoryLocalIPAddress = ip.ToString();
					InputDone(State);
				}
				else
				{
					Warning("W4991-15: IP address malformed.");
				}
			}
			else
			{
				P.RepositoryLocalIPAddress = null;
				InputDone(State);
			}

			DoTheNextThing();
		}

		/// <summary>
		/// Relative paths are resolved by Path.GetFullPath against the process's current directory.
		/// A missing directory is created; an IO failure reaches the catch in ProcessInputLine and
		/// ends in Failed.
		/// </summary>
		private void AcceptDataDirectory(InputLineEvent e)
		{
			string arg;

			arg = AcceptArgument(e, P.DataDirectory);

			if (arg != null)
			{
				arg = Path.GetFullPath(arg);

				if (!Directory.Exists(arg))
				{
					Directory.CreateDirectory(arg);
					Trace(true, $"M4985-17: directory {arg.Quote()} created.");
				}

				P.DataDirectory = arg;
				InputDone(State);
			}
			else if (P.DataDirectory == null)
			{
				// Reached only with a blank answer and no stored directory; the parameter stays
				// pending and is asked again.
				Warning(true, $"E4985-17: directory required.");
			}

			DoTheNextThing();
		}

		private void AcceptDatabaseProvider(InputLineEvent e)
		{
			string arg;

			// A blank answer keeps the stored provider, which passes only if it is already "MSSQL"
			// or "VDB"; a null stored value falls to default.
			arg = AcceptArgument(e, P.DatabaseProvider);

			switch (arg)
			{
				case "1":
				case "MSSQL":
					P.DatabaseProvider = "MSSQL";
					InputDone(State);
					break;

				case "2":
				case "VDB":
					P.DatabaseProvider = "VDB";
					InputDone(State);
					break;

				// The parameter stays pending, so the provider prompt is shown again.
				default:
					Warning($"W4985-14: database provider selection invalid.");
					break;
			}

			DoTheNextThing();
		}

		private void AcceptVoucherCodeDefault(InputLineEvent e)
		{
			string arg = AcceptArgument(e, P.VoucherCodeDefault);

			// The raw, untrimmed text is stored; an empty line clears the value. In every case the
			// parameter counts as done.
			if (!string.IsNullOrEmpty(e.Text))
			{
				P.VoucherCodeDefault = e.Text;
			}
			else
			{
				P.VoucherCodeDefault = null;
			}

			InputDone(State);

			DoTheNextThing();
		}

		/// <summary>
		/// Any non-empty text is stored as entered and an empty line clears it; a non-null
		/// ServiceName later makes CertificateRequestFromCA save into the machine store.
		/// </summary>
		private void AcceptServiceName(InputLineEvent e)
		{
			string arg = AcceptArgument(e, P.ServiceName);

			if (!string.IsNullOrEmpty(e.Text))
			{
				P.ServiceName = e.Text;
			}
			else
			{
				P.ServiceName = null;
			}

			InputDone(State);

			DoTheNextThing();
		}

		#endregion

		////////////////////////////////////////////////////////////////
		#region Certificates

		private void CertificateCheck()
		{
			// Only a missing certificate file is treated as "no certificate" (leading to the
			// certificate menu); any other failure becomes an ErrorEvent and ends in Failed.
			try
			{
				string certificate = P.RepositoryCertificate;

				try
				{
					var credential = HostCertificateLoader.OpenCredential(Protection, certificate, WorkingDirectory);
					Trace(Verbose, $"M4985-19: certificate {credential.UserName.Quote()} ({credential.GetCertHashString()}) found.");
					QueueEvent(new CertificateStatusEvent(credential));
				}
				catch (FileNotFoundException)
				{
					Warning($"W4985-21: certificate {certificate.Quote()} not found.");
					QueueEvent(new CertificateStatusEvent(null));
				}
			}

			catch (Exception ex)
			{
				QueueEvent(new ErrorEvent(ex));
			}
		}

		/// <summary>
		/// Runs on a background task and blocks on the request's Result.
		/// </summary>
		private void CertificateRequestFromCA()
		{
			PfxProtectionService pfx = new PfxProtectionService();

			try
			{
				CUBERepositoryCertReq request = new CUBERepositoryCertReq();
				request.HostName = RepositoryName;
				// With no local address configured, the request carries 0.0.0.0.
				request.HostIPAddress = P.RepositoryLocalIPAddress ?? "0.0.0.0";
				request.HostPort = 4712;

				Trace(ShowCA, "M4990-06: certificate request ...");
				var credentials = request.RequestCertificate().Result;

				Trace(ShowCA, $"M4990-06: certificate received, load credential ...");
				var secure = pfx.OpenCredential(credentials);

				CredentialParameters storage = new CredentialParameters();
				storage.UseStore = true;
				// Configurations with a service name save the credential in the machine store
				// instead of the user store.
				storage.UseMachineStore = P.ServiceName != null;

				Trace(ShowCA, $"M4990-06: credential {secure.UserName.Quote()} save ...", 
					storage.ToDebugString(), 
					secure.ToDebugString());

				pfx.Save(secure, storage);

				Trace(ShowCA, "M4990-06: credential acquisition completed.");
				QueueEvent(new CertificateCreatedEvent(secure));
			}
			catch (Exception ex)
			{
				ex = ex.PruneToSignificant();

				Trace(true, LogSeverity.Error, 
					"M4990-07: credential acquisition failed:\n" + ex.ToSummaryString(), 
					ex);

				QueueEvent(new CertificateFailedEvent(ex));
			}
		}

		/// <summary>
		/// A failure here ends the whole run in Failed, unlike the certificate-authority path,
		/// which returns to the menu.
		/// </summary>
		private void CertificateRequestLocal()
		{
			try
			{
				var security = HostCertificateLoader.CreateCredential(Protection, RepositoryName, RepositoryLocation);

				QueueEvent(new CertificateCreatedEvent(security));
			}
			catch (Exception ex)
			{
				const string cause = "E4985-22: certificate creation failed:";

				Trace(true, LogSeverity.Error, 
					$"{cause}\n{ex.ToSummaryString()}", 
					ex);

				QueueEvent(new ErrorEvent(new ApplicationException(cause, ex)));
			}
		}

		#endregion

		////////////////////////////////////////////////////////////////
		#region Dry Runner Connection

		private async void DryRunStart(int action)
		{
			// Errors while starting or publishing are only traced; the runner is stopped
			// afterwards in every case, and leaving DryRun or ManifestInstall waits for the
			// process exit event.
			try
			{
				DryRunner.Start();

				switch (action)
				{
					case 1 /*upload*/:
						Trace(ShowManifest, "M4993-23: validating repository manifest ...");
						await new RepositoryManifestPublication().WithConfigurator(this).Execute();

						if (P.VoucherCodeDefault != null)
						{
							Trace(ShowManifest, 
								"M4993-23: install default voucher ...");

							await new VoucherCodeConfigurator().WithConfigurator(this).Execute();
						}

						break;
				}
			}
			catch (Exception ex)
			{
				Trace(true, LogSeverity.Error, 
					"E4993-21: dry-run error:\n" + ex.ToSummaryString(), 
					ex);
			}

			await DryRunner.Stop();
		}

		/// <summary>
		/// Connects to the repository up to three times, one second apart, publishes the manifest
		/// on the first successful connection, then runs an "lr -p" shell command.
		/// </summary>
		private async void DryRunStart001()
		{
			ShellCommandParameters request;

			DryRunner.Start();

			try
			{
				var repository = RepositoryManager.Lookup(RepositoryLocation);

				foreach (int count in Enumerable.Range(1, 3))
				{
					var connect = new RepositoryConnectInstruction();
					connect.Repositories.Add(repository);

					using (IInstructionContextHolder ic = Shell.CreateInstructionContext())
					{
						Trace(ShowManifest, 
							$"M4993-20: connecting to {RepositoryLocation.Quote()} ...");

						await connect.ExecuteAsync(ic);

						var status = connect.Status.First();
						Trace(true, "R4993-15: connect result:", 
							status.ToDebugString());

						if (status.IsConnected)
						{
							await DryRunManifestPublication(ic, status, repository);
							break;
						}
					}

					// Reached only after a failed attempt; a successful connection breaks out of
					// the loop before this delay.
					await Task.Delay(1000);
				}

				request = new ShellCommandParameters();
				request.CommandText = "lr -p";

				await Shell.ExecuteAsync(request);
			}

			catch (Exception ex)
			{
				Trace(true, LogSeverity.Error, 
					"E4993-21: DryRun error:\n" + ex.ToSummaryString(), 
					ex);
			}
			finally
			{
				// The runner is first asked to exit and given a second before it is terminated.
				DryRunner.SendCommand("exit");
				await Task.Delay(1000);

				Trace(true, "M4993-16: kill dryrun ...");
				DryRunner.Terminate();
			}
		}

		/// <summary>
		/// Does nothing when the manifest already exists. Otherwise owner access is required, and
		/// the user manifest is published before the repository manifest, both with the configured
		/// display name and description.
		/// </summary>
		private async Task DryRunManifestPublication(
			IInstructionContextHolder ic, 
			RepositorySessionStatus status,
			IRepositoryLocator repository)
		{
			if (!status.IsManifestAvailable)
			{
				Trace(ShowManifest, "M4993-20: repository manifest unavailable, try install ...");

				if (status.GeneralAccess != "Owner")
				{
					throw new ApplicationException($"E4993-19: repository owner access required.");
				}

				var publish = new PublishInstruction().WithRepository(repository);
				publish.Kind = ManifestKind.User;
				publish.DisplayName = P.RepositoryDisplayName;
				publish.Description = P.RepositoryDescription;

				Trace(ShowManifest, "M4993-20: publish user manifest ...");
				await publish.ExecuteAsync(ic);

				publish = new PublishInstruction().WithRepository(repository);
				publish.Kind = ManifestKind.Repository;
				publish.DisplayName = P.RepositoryDisplayName;
				publish.Description = P.RepositoryDescription;

				Trace(ShowManifest, "M4993-20: publish repository manifest ...");
				await publish.ExecuteAsync(ic);
			}
			else
			{
				Trace(ShowManifest, "M4993-20: repository manifest is available.");
			}
		}

		/// <summary>
		/// Raised from the runner's exit event; queuing hands the exit to the event thread.
		/// </summary>
		private void OnDryRunExited(object sender, EventArgs e)
		{
			QueueEvent(new DryRunExitedEvent());
		}

		private void ProcessDryRunExited(DryRunExitedEvent e)
		{
			if (State is DryRun)
			{
				SetState(new AskWantEdit());
			}
			else if (State is ManifestInstall manifest)
			{
				// A ManifestInstall built without Next falls back to the edit menu.
				SetState(manifest.Next ?? new AskWantEdit());
			}
			else
			{
				ReportUnhandledEvent(e);
			}
		}

		#endregion

		/// <summary>
		/// Returns the name unchanged when it passes the host name check, else null, which
		/// AcceptHostName treats as rejected.
		/// </summary>
		private string ValidateRepositoryName(string text)
		{
			return NameValidation.ValidateHostName(text) ? text : null;
		}

		/// <summary>
		/// Advances to the first pending parameter prompt, or to SaveConfiguration once every input
		/// type is completed.
		/// </summary>
		private void DoTheNextThing()
		{
			var last = State;

			// Passing through Validation means the machine always leaves the current state first,
			// so a rejected answer re-enters the same prompt state and asks again.
			SetState(new Validation());

			StateBase next = GetPendingInput();

			if (next is InputState input)
			{
				next = input;
			}
			else if (next == null)
			{
				next = new SaveConfiguration();
			}

			SetState(next);
		}

#pragma warning disable CS0693
		/// <summary>
		/// Marks states in which a run is in progress; ProcessStart queues Start callers only while
		/// the state derives from this.
		/// </summary>
		private abstract class Running : StateBase
		{
			protected Running() { }
		}

        private abstract class InputState : Running
		{
			protected InputState() { }
		}

		/// <summary>
		/// A state that carries the state to go to next when its work ends.
		/// </summary>
		private abstract class NestedState : Running
		{
			public StateBase Next { get; }

			protected NestedState(StateBase next)
			{
				Next = next;
			}
		}

		private class Detection : Running
		{
			public Detection() { }
		}

		private class Validation : Running
		{
			public Validation() { }
		}

		/// <summary>
		/// Wraps a parameter state to ask whether its current value should be changed before
		/// editing it.
		/// </summary>
		private class ShouldInput : Running
		{
			public bool KeepByDefault => true;

			public StateBase Next;

			public ShouldInput(StateBase next)
			{
				Next = next;
			}
		}

		private class HostName : InputState
		{
			public HostName() { }
		}

		private class RepositoryDisplayName : InputState
		{
			public RepositoryDisplayName() { }
		}

		private class DatabaseCatalogName : InputState
		{
			public DatabaseCatalogName() { }
		}

		private class DatabaseProvider : InputState
		{
			public DatabaseProvider() { }
		}

		private class DataDirectory : InputState
		{
			public DataDirectory() { }
		}

		private class VoucherCodeDefault : InputState
		{
			public VoucherCodeDefault() { }
		}

		private class ServerCertificate : InputState
		{
			public ServerCertificate() { }
		}

		private class RepositoryLocalIPAddress : InputState
		{
			public RepositoryLocalIPAddress() { }	
		}

		private class ServiceName : InputState
		{
			public ServiceName() { }
		}

		private class AskWantEdit : InputState
		{
			public AskWantEdit() { }
		}

		private class SaveConfiguration : Running
		{
			public SaveConfiguration() { }
		}

		private class CertificateMenu : InputState
		{
			public CertificateMenu() { }
		}

		private class CertificateRequesting : Running
		{
			public CertificateRequesting() { }
		}

		/// <summary>
		/// Next is entered once a certificate is present.
		/// </summary>
		private class CertificateChecking : NestedState
		{
			public bool AllowMenu => true;

			public CertificateChecking(StateBase next) : base(next) { }
		}

		private class ConfigurationValidating : NestedState
		{
			public ConfigurationValidating(StateBase next = null) : base(next) { }
		}

		private class ConfigurationPrint : NestedState
		{
			public ConfigurationPrint(StateBase next) : base(next) { }
		}

		private class ManifestInstall : NestedState
		{
			public ManifestInstall(StateBase next) : base(next) { }
		}

		private class DryRun : Running
		{
			public DryRun() { }
		}

		private class Completed : StateBase
		{
			public Completed() { }
		}

		private class Cancelled : StateBase
		{
			public Cancelled() { }
		}

		/// <summary>
		/// Holds the error passed to the waiting Start callers.
		/// </summary>
		private class Failed : StateBase
		{
			public Exception Error { get; }

			public Failed(Exception error)
			{
				Error = error;
			}
		}

		private class InputLineEvent : EventBase
		{
			public string Text { get; }

			public bool WasCancelled { get; }

			public InputLineEvent(string text, bool cancelled)
			{
				// The text is never null, even when a caller passes null.
				Text = text ?? "";
				WasCancelled = cancelled;
			}
		}

		private class CertificateStatusEvent : EventBase
		{
			public ISecurityContext Credential { get; }

			public CertificateStatusEvent(ISecurityContext security)
			{
				Credential = security;
			}
		}

		private class CertificateRequestEvent : EventBase
		{
			public CertificateRequestEvent() {}
		}

		private class CertificateCreatedEvent : EventBase
		{
			public ISecurityContext Security { get; }

			public CertificateCreatedEvent(ISecurityContext security)
			{
				// Rejecting null ensures ProcessCertificateCreated can always read the certificate
				// hash.
				Security = security ?? throw new ArgumentNullException(nameof(security));
			}
		}

		private class CertificateFailedEvent : EventBase
		{
			public Exception Error { get; }

			public CertificateFailedEvent(Exception ex)
			{
				Error = ex;
			}
		}

		private class DryRunExitedEvent : EventBase
		{
			public DryRunExitedEvent() { }
		}
#pragma warning restore CS0693
	}
}
