/*
 * Declares asynchronous posting operations keyed by a publication manifest: send a change set,
 * read existing postings, and recall one. The acting security context, options and extra
 * repositories are optional.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using DORLERIA.Changes;
using DORLERIA.Messages.Data;

using Security.Context;


namespace DORLERIA.Interfaces
	{
	public interface IPostingManager
		{
		Task<PostingResult> SendPosting(IPublicationManifest manifest, ChangeSet cset, ISecurityContext actor = null, 
			PostingParameters parameters = null, IEnumerable<string> additionalrepositories = null);

		Task<PostingResult[]> ReadPostings(IPublicationManifest manifest, ISecurityContext actor = null, 
			IEnumerable<string> additionalrepositories = null);


		Task<PostingResult> RecallPosting(IPublicationManifest manifest, ISecurityContext actor = null);
		}
	}
