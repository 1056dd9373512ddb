/*
 * Runs a mastered query whose QueryParameters are built up through this object's properties and
 * placed in the outgoing query by CreateQuery. Direction and Fetch read and write straight through
 * to the current Parameters, so assigning new Parameters replaces earlier settings, including the
 * default Fetch of 3.
 */
using System;

using BRIVOTEC.Diagnostics;
using BRIVOTEC.Consensus.Client.Operations.Abstract;
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Consensus.Messages;
using DRATAVEL.Data;

namespace BRIVOTEC.Consensus.Client.Operations
{
public class
QueryOperation : MasteredOperation
	{
	/// <summary>Content-type defining the attachment type being queried.</summary>
	public string
	ContentType => Parameters.ContentType;
	
	
	public QueryDirection
	Direction { get => Parameters.Direction; set => Parameters.Direction = value; }
	
	public int
	Fetch { get => Parameters.Fetch; set => Parameters.Fetch = value; }


	public override string
	OperationName { get => "QUERY"; }

	private QueryParameters
	_parameters;
	public QueryParameters
	Parameters { get => _parameters; set => SetParameters(value); }

	public
	QueryOperation(ConsensusKey key) : base(key)
		{
		_parameters = new QueryParameters();
		Fetch = 3;
		}
		
	protected override QueryMessage
	CreateQuery()
		{
		DebugVerifier.Assert(Parameters != null);
		
		var query = base.CreateQuery();
		query.Parameters = Parameters;
		
		return query;
		}
		
	private void
	SetParameters(QueryParameters value)
		{
		// Null is rejected so the pass-through properties always have parameters to use.
		value = value ?? throw new ArgumentNullException();
		_parameters = value;
		}
	}
}
