/*
 * One DistinguishedName component: a plain list of attribute type-value pairs.
 */
using System.Collections.Generic;

namespace Security.X500
{
	public class RelativeDistinguishedName : List<AttributeTypeAndValue>
	{
	}
}
