/*
 * Holds a public, settable list of collection-protection keys and nothing else; the class adds no
 * behavior around that list.
 */
using System.Collections.Generic;
using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;
using DORLERIA.Security;

namespace DORLERIA.Security.Data
{
	///<summary>CollectionProtectionKeySet </summary>
	public class CollectionProtectionKeySet
	{
		public List<DORLERIA.Security.ICollectionProtectionKey> CPKs;

}}
