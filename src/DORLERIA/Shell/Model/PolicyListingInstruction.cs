/*
 * Implements policy-list. ExecuteAsync resolves the acting security context and a repository,
 * opens the repository's retention service client, sends a query request, prints the returned
 * policies and keeps them in Result. Parse ignores all tokens, so ActorUserName and Repository can
 * only be set through their properties.
 */
using DORLERIA.Local;
using DORLERIA.Shell.Abstract;
using DORLERIA.Shell.Attributes;
using DORLERIA.Shell.Commands;
using DRATAVEL.Data;
using Common;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Security.Context;

namespace DORLERIA.Shell.Model
{
    [CommandName("policy-list", "pl")]
    public class PolicyListingInstruction : InstructionModelAsync
    {
        public string ActorUserName
        {
            get;
            set;
        }

        public IRepositoryLocator Repository
        {
            get;
            set;
        }

        public List<RetentionPolicyStatus> Result
        {
            get;
            private set;
        }

        public static PolicyListingInstruction Parse(IEnumerable<string> tokens)
        {
            var obj = new PolicyListingInstruction();

            return obj;
        }

        public override async Task ExecuteAsync(IInstructionContext ic)
        {
            var actor = ic.GetSecurity(ActorUserName, false);
            // An explicitly set Repository takes priority; otherwise the context's default locator
            // is used, and if neither yields one that is an error.
            var repository = this.Repository ?? ic.GetRepository(null);

            if (repository == null)
            {
                throw new ArgumentException("E5152-05: repository required.");
            }
            repository.GetRepositoryService(out DRATAVEL.ICUBE4365Client client, actor);
            var qretain = new RetentionRequest
            {
                Action = RetentionAction.Query
            };
            var qresponse = await client.Retain(qretain);

            // Result is assigned even when the response has no policies, so in that case it
            // becomes null.
            this.Result = qresponse.Policies;
            if (qresponse.Policies != null)
            {
                ic.PrintPolicies(actor, qresponse.Policies);
            }
            else
            {
                ic.Print("D4740-05: no retention policies found.");
            }
        }
    }
}
