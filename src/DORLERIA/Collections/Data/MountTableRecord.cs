/*
 * Defines the mount mode and state codes, the mount table row, the query filter used to read rows,
 * and the per-collection outcome of a mount or unmount. Records are plain mutable fields, and
 * Clone copies them shallowly.
 */
using System;
using System.Collections.Generic;

namespace DORLERIA.Collections.Data
	{
	public enum MountMode
		{
		Disabled = 0,
		OnDemand = 1,
		Automatic = 2,
		InvalidNoUnmount = 3,
		/// <summary>
		/// AutoMount and ManualMount are aliases with the same values as Automatic and OnDemand, so
		/// they compare equal to them.
		/// </summary>
		AutoMount = Automatic,
		ManualMount = OnDemand,
		}



	/// <summary>
	/// The values are not contiguous (3, 4 and 6 are undefined), and Attached, Error and
	/// MountFailed are aliases of Mounted and Failed.
	/// </summary>
	public enum MountState
		{
		Unspecified = 0,
		NotMounted = 1,
		Mounting = 2,
		Mounted = 5,
		Available = 7,
		Unavailable = 8,
		Failed = 9,
		Locked = 10,
		Origin = 11,
		Attached = Mounted,
		Error = Failed,
		MountFailed = Failed,
		}



	public class MountTableRecord 
		{

		public string CollectionURI = null;
		public string MountPath = null;

		public List<string> Repositories = null;
		public string UserName = null;
		public int Sequence = 0;
		public string ManifestKind = null;
		public MountMode MountMode = MountMode.Disabled;
		/// <summary>
		/// Has no initializer, so a new record starts at 0, which is Unspecified.
		/// </summary>
		public MountState MountState;

		public string MachineName = null;
		public string ErrorMessage = null;
		public DateTime FirstMounted;

		public string DisplayName;
		public string Description;

		public string ActorUserName = null;
		

		public MountTableRecord() {  }


		/// <summary>
		/// Shallow copy: the clone shares the same Repositories list instance.
		/// </summary>
		public MountTableRecord Clone() => (MountTableRecord)MemberwiseClone();


		}


	/// <summary>
	/// Used to query mount table conditionally.
	/// </summary>
	public class MountTableQuery
		{
		public bool AutoMountOnly;
		public string MountPath;
		public string CollectionURI;
		public int Fetch;
		public int Offset;

		}


	/// <summary>
	/// Used to report mounting or unmounting result outcome.
	/// </summary>
	public class MountTableResult
		{

		public string CollectionURI;
		public string MountPath;
		public Exception Error;

		}

	}
