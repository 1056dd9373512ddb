/*
 * One named element of a query path. MIQueryAnalyzer reads Name from each segment.
 */
namespace MIF.Data
{
	public class MISegment
	{
		public string Name;

		public MISegment()
		{

		}

		public MISegment(string name)
		{
			Name = name;
		}
    }
}
