/*
 * Builds package search criteria from branch, catalog and version arguments and a member-less
 * marker type, which Combine joins into one argument.
 */
using System;
using System.Collections.Generic;

namespace QUASADEX.Commands.Deployment
{
	public abstract class PackageSearchArgument
	{
		/// <summary>
		/// Skips a null side, so Combine(null, b) returns b and two nulls give null; two real
		/// arguments are wrapped without flattening, so Combine(Combine(a, b), c) holds
		/// [combined(a, b), c].
		/// </summary>
		public static PackageSearchArgument Combine(PackageSearchArgument left, PackageSearchArgument right)
		{
			if (left == null)
				return right;
			if (right == null)
				return left;
			return new SearchArguments.PackageCombinedSearchArgument(left, right);
		}
	}
}

namespace QUASADEX.Commands.Deployment.SearchArguments
{
	using System.Collections.Generic;
	using QUASADEX.Commands.Catalog;
	using QUASADEX.Commands.Deployment;

	public class PackageBranchSearchArgument : PackageSearchArgument
	{
		public PackageBranchSearchArgument()
		{
		}
		public PackageBranchSearchArgument(String branch)
		{
			Branch = branch;
		}
		public string Branch;
	}

	public class PackageCatalogSearchArgument : PackageSearchArgument
	{
		public object Catalog;
	}

	public class PackageCombinedSearchArgument : PackageSearchArgument
	{
		public List<PackageSearchArgument> Elements = new List<PackageSearchArgument>();
		public PackageCombinedSearchArgument()
		{
		}
		/// <summary>
		/// AddRange keeps the given order and any null entries; a null array throws
		/// ArgumentNullException.
		/// </summary>
		public PackageCombinedSearchArgument(params PackageSearchArgument[] arguments)
		{
			Elements.AddRange(arguments);
		}
	}

	public class PackageCurrentSearchArgument : PackageSearchArgument
	{
	}

	public class PackageVersionSearchArgument : PackageSearchArgument
	{
		public PackageVersionSearchArgument()
		{
		}
		public PackageVersionSearchArgument(string filter)
		{
			VersionFilter = filter;
		}
		public String VersionFilter;
	}
}
