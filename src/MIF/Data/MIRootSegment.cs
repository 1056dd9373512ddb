/*
 * Path segment that also carries an arbitrary Header object beside the inherited Name.
 */
namespace MIF.Data
{
	public class MIRootSegment : MISegment
	{
		public object Header { get; set; }
	}

}
