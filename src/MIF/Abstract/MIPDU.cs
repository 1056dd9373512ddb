/*
 * Empty abstract base class. MIStatus in this document derives from it.
 */
using MIF.Data;

namespace MIF.Abstract
{
	public abstract class MIPDU
	{
	}
}
