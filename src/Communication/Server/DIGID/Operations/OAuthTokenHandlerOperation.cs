/*
 * Builds an OAuth token handler whose success and failure redirect targets come from the command
 * node's expressions.
 */
namespace Communication.Server.DIGID.Operations
{
using QUASADEX;
using QUASADEX.Exceptions;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Factory;
using QUASADEX.Operations;

using Commands = Communication.Server.DIGID.Commands;
	
internal class OAuthTokenHandlerOperation : StandardOperation
{
	public OAuthTokenHandlerOperation(IExecutionContext ec, OperationJournalWriter journal = null) : base(ec, journal)
	{
	}

	protected Commands.OAuthTokenHandlerFactory Node { get; private set; }

	public OAuthTokenHandlerOperation WithNode(Commands. OAuthTokenHandlerFactory node)
    {
		Node = node;
		return this;
    }

    /// <summary>
    /// Both redirect expressions are evaluated here, once, when Execute runs; WithNode must be
    /// called first.
    /// </summary>
    public object Execute()
    {
        OAuthTokenHandler ret;
        try
        {
            ret = new OAuthTokenHandler
            {
                RedirectSuccessTo = base.ExpressionConverter.ConvertToString(EC, Node.RedirectSuccess),
                RedirectFailureTo = base.ExpressionConverter.ConvertToString(EC, Node.RedirectFailure)
            };
        }
        finally
        {
        }

        return ret;
    }
}
}
