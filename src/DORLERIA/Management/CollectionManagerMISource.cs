/*
 * Exposes a collection manager's state as management record sets. Query chooses record sets by the
 * first path name. An empty path gives a self record plus the names of the two nested collections.
 * "Collections" lists the manager's entries, and "Locks" lists its lock entries. Converters copy
 * each entry into a plain record before a record set is built from the sequence.
 */
using DORLERIA.Collections;
using DORLERIA.Interfaces;
using DORLERIA.Management.Abstract;
using DORLERIA.Management.Data;
using Common;
using MIF;
using MIF.Converters;
using MIF.Data;
using System;
using System.Linq;

namespace DORLERIA.Management
{
   
    /// <summary>
    /// Source of mi data for collection managers.
    /// </summary>
    class CollectionManagerMISource : AONMISourceBase
    {
        protected ICollectionManager Collections { get; }

        /// <summary>
        /// A null manager is rejected here, so Query can use Collections without null checks.
        /// </summary>
        public CollectionManagerMISource(ICollectionManager collection) 
            => Collections = collection ?? throw new ArgumentNullException(nameof(collection));

        protected override MIResult Query(MIResult result, MIQueryAnalyzer qa)
        {
            result.Origin = Collections.GetType().Name;

            if (qa.NumberOfSegments == 0)
            {
                result = result
                    .WithRecordSet(GetSelfRS())
                    .WithRecordSet(GetNestedCollectionsRS());
                    
            }
            else
            {
                // Only the first name is examined, and any further segments are ignored. For
                // example, a path whose first name is Locks returns the lock record set.
                string name = qa.Names.First();
                switch (name)
                {
                    // nameof yields "Collections", the same name that GetNestedCollectionsRS
                    // advertises. Renaming the property changes both the accepted and the
                    // advertised name.
                    case nameof(Collections):
                        result = result.WithRecordSet(GetCollectionsRS());
                        break;

                    case "Locks":
                        result = result.WithRecordSet(GetLocksRS());
                        break;

                    default:
                        throw new NotSupportedException("E4333-07: AONMI query " + qa.Path.Quote() + " was not supported.");
                }
            }

            #region log

            // This is reached only on success, because an unsupported name throws before logging.
            Trace(Verbose, "M4862-11: query " + qa.Path + ":", result.ToDebugString());

            #endregion

            return result;
        }

        CollectionEntryMI ConvertCollectionEntry(ICollectionManagerEntry entry)
        {
            CollectionEntryMI result = new CollectionEntryMI
            {
                CollectionURI   = entry.CollectionURI,
                FileName        = entry.FileName
            };

            return result;
        }

        LockEntryMI ConvertLockEntry(ILockEntry entry)
        {
            LockEntryMI result = new LockEntryMI
            {
                Path = entry.Path
            };

            return result;
        }

        MIRecordSet GetSelfRS()
        {
            // The null-conditional reads leave DefaultRepository or DefaultUserName null when the
            // manager has no default repository or security.
            CollectionManagerMI handle = new CollectionManagerMI
            {
                DefaultRepository   = Collections.DefaultRepository?.Location,
                DefaultUserName     = Collections.DefaultSecurity?.UserName,
                Implementation      = Collections.GetType().FullName
            };

            // Managers that are not workspaces keep IsInventoryMounted false and
            // ApplicationHostURI null.
            if (Collections is IWorkspace workspace)
            {
                handle.IsInventoryMounted = workspace.IsInventoryMounted;
                handle.ApplicationHostURI = workspace.ApplicationHostURI;
            }
            
            var result  = MIRecordSetFactory.CreateSelf(handle);
            return result;
        }

        MIRecordSet GetCollectionsRS()
        {
            // Select is deferred, so entries are converted when the factory enumerates the
            // sequence, not here.
            var handles = Collections.Entries.Select(ConvertCollectionEntry);

            var result  = MIRecordSetFactory.Create(nameof(Collections), handles);
            return result;
        }

        MIRecordSet GetNestedCollectionsRS()
        {
            return MIRecordSetFactory.CreateCollection(new MICollection(nameof(Collections)), new MICollection("Locks"));
        }

        MIRecordSet GetLocksRS()
        {
            var handles = Collections.GetLockEntries().Select(ConvertLockEntry);

            var result = MIRecordSetFactory.Create("Locks", handles);
            return result;
        }
    }
}
