/*
 * Query source contract that returns a task of MIResult, and an extension of it that adds a
 * Populate task.
 */
using System.Threading.Tasks;

namespace MIF
{
    public interface IMIEnumerator : IMISource
    {
        Task Populate();
    }

    public interface IMISource
	{

		Task<MIResult> Query(MIQuery query);
	}
}
