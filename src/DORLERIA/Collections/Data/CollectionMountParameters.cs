/*
 * Holds the settings for mounting a collection: security context, create flag, repository URIs,
 * paths and mode flags. Clone is a shallow MemberwiseClone, so a clone shares the original's
 * Repositories list.
 */
using System.Collections.Generic;

using Common;
using Security.Context;

using static DORLERIA.Collections.Data.MountTableRecord;


namespace DORLERIA.Collections.Data
	{
	public class CollectionMountParameters
		{

		[ObjectDebugCompact]
		public ISecurityContext Security;
		public bool CreateIf;


		public List<string> Repositories;
		public string MountPath;
		public string ConnectionString;
		public string ContainerFile;
		public bool IsHidden;
		public bool IsPersistent;
		public bool IsDefaultDocument;
		public bool IsDefaultApplication;
		public bool IsReadOnly;
		public bool DisableAggregation;

		public CollectionMountParameters() { }

		public CollectionMountParameters(string filename) { this.MountPath = filename; }


		public CollectionMountParameters Clone() => (CollectionMountParameters)this.MemberwiseClone();

		/// <summary>
		/// Creates the list on first use and appends without checking for duplicates. It returns
		/// the same instance so calls can be chained, e.g. new
		/// CollectionMountParameters(path).WithRepository(a).WithRepository(b).
		/// </summary>
		public CollectionMountParameters WithRepository(string uri)
			{
			this.Repositories = this.Repositories ?? new List<string>();
			this.Repositories.Add(uri);
			return this;
			}
		}

	}
