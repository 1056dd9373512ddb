/*
 * Reports the status of one namespace for display, covering its identity, transfer activity, root
 * and local flags, type, content, actor, protection, and storage and volume details. The namespace
 * and storage kinds are runtime type references, separate from the storage URI string. Nullable
 * fields such as ChangeTime, LoadingDuration and the snapshot and change set counts can stay unset
 * instead of holding zero or a default date.
 */
using System;

using QUASADEX.Attributes;
using Common;
using QUASADEX;
using QUASADEX.RuntimeTypes;
using QUASADEX.Commands.Database;
using QUASADEX.Interfaces;

namespace QUASADEX.Commands.Namespace.Results
{
	/*********************************************************************************************/
	[HtmlConverter("NamespaceResultToHtmlConverter")]
	public class NamespaceStatusResult
	{
		public Int64 ID;
		public string URI;

		/// <summary>
		/// A transfer state given with the count and byte total of transfers still active.
		/// </summary>
		public ObjectState TransferState;
		public int ActiveTransferCount;
		public Int64 ActiveTransferBytes;
		
		/// <summary>
		/// Two independent flags; nothing here makes them exclusive.
		/// </summary>
		public bool IsRoot;
		public bool IsLocal;
		
		public string Type;
		/// <summary>
		/// Nullable, so a missing change time stays distinct from DateTime's default value.
		/// </summary>
		public DateTime? ChangeTime;
		public object Content;
		public object Actor;
		public object Protection;
        
        /// <summary>
        /// A type reference rather than a name string, like StorageKind below.
        /// </summary>
        public RuntimeTypeReference NamespaceKind;
        
        public RuntimeTypeReference StorageKind;
		public string StorageURI;

        /*****************************************************************************************/
        public object Package;

        /*****************************************************************************************/
        public string FileSystemName;

        /*****************************************************************************************/
        public string VolumeName;

        /*****************************************************************************************/
        public string MountPoint;

        /*****************************************************************************************/
        public string RelativePath;

        /*****************************************************************************************/
        public Guid VolumeGuid;

        /*****************************************************************************************/
        public Double? LoadingDuration;

		/*****************************************************************************************/
		public int? NumberOfSnapshotsApplied;

		/*****************************************************************************************/
		public int? NumberOfChangeSetsApplied;
    }
}
