using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DORLERIA.Shell.Attributes;
using DORLERIA.Shell.Abstract;
using Common;
using Common.Collections;
using Security.Context;
using DORLERIA.Repositories;
using DORLERIA.Repositories.Data;

namespace DORLERIA.Shell.Model
{
	/// <summary>
	/// Connects each named repository through the monitor, all in parallel, and keeps each one's
	/// session status.
	/// </summary>
	[CommandName("repository-connect", "connect")]
	public class RepositoryConnectInstruction : InstructionModelAsync
	{
		public string ActorUserName{get;set;}

		public OrderedSet<IRepositoryLocator> Repositories{get;}

		/// <summary>
		/// The session status of each repository, in the order of Repositories; a repository
		/// without a session yet reads as not connected.
		/// </summary>
		public RepositorySessionStatus[] Status{get; private set;}

		public RepositoryConnectInstruction()
		{
			this.Repositories = new OrderedSet<IRepositoryLocator>();
		}

		/// <summary>
		/// RepositoryConnectInstruction::Parse
		///
		/// repository-connect|connect
		///
		/// [-a actor] [-v] [repository-name|Url]:
		/// </summary>
		public static RepositoryConnectInstruction Parse(IEnumerable<string> tokens)
		{
			int state = 1;
			var model = new RepositoryConnectInstruction();

			foreach(var token in tokens)
			{
				switch(state)
				{
				case 1:
					if(token.StartsWith("-"))
					{
						switch(token)
						{
						case "-a":
							state = 2;
							break;

						case "-v":
							model.Verbose = true;
							break;

						default:
							throw new ArgumentException("E4515-15: option "+token.Quote() + " was not supported.");
						}
					}
					else
					{
						model.Repositories.Add(InstructionModelAsync.RM.GetRepositoryLocator(token));
					}
					break;

				case 2:
					model.ActorUserName = token;
					state = 1;
					break;
				}
			}

			return model;
		}

		public override async Task ExecuteAsync(IInstructionContext ic)
		{
			var actor = ic.GetSecurity(this.ActorUserName, required:false);
			var monitor = ic.Collections.Repositories;
			// An empty Repositories set connects the default repository.
			var work = ic.GetRepositories(this.Repositories).Select(r => ConnectWork(monitor, r, actor));

			var slist = await Task.WhenAll(work);

			this.Status = slist.Select(s => s.Session ?? new RepositorySessionStatus { Location = s.Location, HostName = s.HostName, Error = s.ConnectError }).ToArray();

			Trace(Verbose, $"M4515-16: {Status.Count(s => s.IsConnected)} of {Status.Length} repositories connected.");

			if(!ic.IsSilent)
				ic.PrintRepositoryStatus(slist);
		}

		/// <summary>
		/// The monitor connects in the background; the status read right after may still show the
		/// repository as not connected.
		/// </summary>
		Task<RepositoryMonitorStatus> ConnectWork(IRepositoryMonitor monitor, IRepositoryLocator repository, ISecurityContext security)
		{
			monitor.Connect(repository, security);
			return monitor.GetMonitorStatus(repository, security, nocache: true);
		}
	}
}
