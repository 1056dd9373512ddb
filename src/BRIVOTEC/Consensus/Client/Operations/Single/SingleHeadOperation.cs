using System.Linq;
using BRIVOTEC.Consensus.Client.Operations.Abstract;
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Consensus.Messages;
using DRATAVEL.Data;

namespace BRIVOTEC.Consensus.Client.Operations.Single
{
	/// <summary>
	/// HEAD of one key: asks the key's master for its content locators; Result tells whether the
	/// contingent holds the content.
	/// </summary>
	public class SingleHeadOperation : MasteredOperation
	{
		public bool Result { get; private set; }

		public override string OperationName
		{
			get { return "HEAD"; }
		}

		public SingleHeadOperation( ConsensusKey key )
			: base(key)
		{
		}

		protected override QueryMessage CreateQuery()
		{
			var query = base.CreateQuery();
			query.Parameters = new QueryParameters();
			query.Parameters.ContentType = LocatorContentType;
			return query;
		}

		protected override void OnQueryComplete( Mastered mastered, QueryMessage queryresponse )
		{
			Result = ExtractContentLocators(queryresponse).Any();

			base.OnQueryComplete(mastered, queryresponse);
		}
	}
}
