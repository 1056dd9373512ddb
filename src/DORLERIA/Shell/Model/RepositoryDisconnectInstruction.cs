/*
 * Implements the repository-disconnect command. Parse collects an optional actor, the verbose flag
 * and any number of repository names or URLs. ExecuteAsync then has the context's repository
 * monitor disconnect each resolved repository on behalf of that actor, who may be absent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DORLERIA.Shell;
using DORLERIA.Shell.Attributes;
using DORLERIA.Shell.Abstract;
using Common;
using Common.Collections;
using Security.Context;
using DORLERIA.Repositories;

namespace DORLERIA.Shell.Model
{
	[CommandName("repository-disconnect", "disconnect")]
	public class RepositoryDisconnectInstruction : InstructionModelAsync
	{
		public string ActorUserName{get;set;}

		public OrderedSet<IRepositoryLocator> Repositories{get;}

		public RepositoryDisconnectInstruction()
		{
			this.Repositories = new OrderedSet<IRepositoryLocator>();
		}

		/// <summary>
		/// RepositoryDisconnectInstruction::Parse
		///
		/// repository-disconnect|disconnect
		///
		/// [-a actor] [-v] [repository-name|Url]:
		/// </summary>
		public static RepositoryDisconnectInstruction Parse(IEnumerable<string> tokens)
		{
			// State 1 reads switches and repository tokens; state 2 takes the value after -a and
			// returns to 1. Only -a and -v are accepted as switches.
			int state = 1;
			var model = new RepositoryDisconnectInstruction();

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
							throw new ArgumentException("E4515-14: option "+token.Quote() + " was not supported.");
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
			// The actor is optional here, so a disconnect can run without a security context.
			var actor = ic.GetSecurity(this.ActorUserName, required:false);
			var monitor = ic.Collections.Repositories;
			// The selected repositories come from ic.GetRepositories, which receives the parsed
			// list.
			var work = ic.GetRepositories(this.Repositories).Select(r => DisconnectWork(monitor, r, actor));

			// DisconnectWork is synchronous, so each Disconnect runs in turn as WhenAll enumerates
			// the Select, not in parallel.
			await Task.WhenAll(work);

			return;
		}

		Task DisconnectWork(IRepositoryMonitor monitor, IRepositoryLocator repository, ISecurityContext security)
		{
			monitor.Disconnect(repository, security);
			return Task.FromResult(0);
		}
	}
}
