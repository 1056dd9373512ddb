/*
 * Implements the "search" command: it gathers keywords, anchors and repository choices from
 * tokens, runs a SearchTask over the chosen repositories, and prints the matching manifests. Each
 * keyword is hashed with SHA-256 and combined with the raw byte anchors into a single anchor
 * array. The found result is kept in Result so callers can read it after ExecuteAsync, even in
 * silent mode.
 */
using DORLERIA.Publications.Data;
using Common.Collections;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Common;
using DORLERIA.Shell.Abstract;
using DORLERIA.Shell.Attributes;
using DORLERIA.Publications;
using DORLERIA.Repositories;
namespace DORLERIA.Shell.Model;

[CommandName("search")]
public class SearchInstruction : Abstract.InstructionModelAsync
{
	public List<byte[]>  Anchors  { get; }
	public HashSet<string> Keywords { get; }
    public OrderedSet<IRepositoryLocator> Repositories { get; }
    public PublicationSearchResult Result { get ; private set; }
    public bool SearchAll { get; set; }
	public bool ShowExtended { get; set; }

	public SearchInstruction()
	{
		Anchors  = new();
		Keywords    = new();
        Repositories = new();
	}

	public static SearchInstruction Parse(IEnumerable<string> tokens)
	{
		// State 1 reads options and keywords. State 2 means the next token names a repository for
		// -r, after which parsing returns to state 1. Unknown dash options throw, while any other
		// token is added to the keyword set.
		var position = 1;
        var result = new SearchInstruction();

		foreach (var token in tokens)
		{
			if (1 == position)
			{
				if (token.StartsWith("-"))
					switch (token)
					{
						default:
							throw new ArgumentException($"E4523-08: option {token.Quote()} was not accepted.");

						case "-r":
							position = 2;

							break;

						case "-v":
							result.SetVerbose(true);

							break;

						case "-*":
                        case "--all":

							result.SearchAll = true;

                            break;

						case "-p":

							result.ShowExtended = true;

							break;
					}
                else
					result.Keywords.Add(token);
			}
            else
                if (2 == position)
                {
                    // Each -r adds one locator, so several repositories can be named.
                    result.Repositories.Add(RepositoryManager.Instance.GetRepositoryLocator(token));

                    position = 1;
                }
        }

        return result;
	}

    public override async Task ExecuteAsync(IInstructionContext ic)
    {
        var security    = ic.GetSecurity();
        // Precedence: --all or -* uses the context's search repositories, ignoring any -r list.
        // Otherwise the -r list is used, and only without one are the defaults used.
        var repositories = SearchAll ? ic.GetSearchRepositories() : Repositories.Any() ? Repositories : ic.GetDefaultRepositories();

        // An empty selection after that precedence is an error, not an empty search.
        if (!repositories.Any())
            throw new ArgumentException("E4523-11: repository required.");

		if (Verbose)
			ic.Print("- " + repositories.Select(e => e.Location).ToSeparatorList("\n- "), LogSeverity.Notice);

        // Parse never fills Anchors, so for parsed commands only the keyword hashes end up in this
        // array.
        var anchors = Keywords.Select(e => e.ToSHA256()).Union(Anchors).ToArray();
        // Waits for the search to finish and takes its result before anything is printed.
        var result  = new SearchTask(ic.GetRAC(security)).WithRepositories(repositories).WithAnchors(anchors).Start().Result;

        Result = result;

		if (!ic.IsSilent)
		{
			ic.Print($"D5132-04: search found {result.Manifests.Length} result(s):", LogSeverity.Notice);

			await ic.PrintSearchResult(result, ShowExtended);
		}
    }
}
