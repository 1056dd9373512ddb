/*
 * Keeps per-repository preferences in a dataset with a Locations table keyed by canonical location
 * and a Storages table keyed by storage key. Each public method wraps its request in an event and
 * queues it, and the constructor binds each event type to its work method, so callers await the
 * event's task for the result. Update records session or monitor status as location and storage
 * rows, deriving search priority and features from the advertised services. WriteSettings sets one
 * column of a location row, and GetSettings reads location rows back joined with their storage
 * row. The work methods accept their changes and queue a DataSetModifiedEvent, while Save only
 * queues a SaveEvent.
 */
#pragma warning disable 109
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DORLERIA;
using DORLERIA.Converters;
using DORLERIA.Interfaces;
using DORLERIA.Repositories.Data;
using DORLERIA.Repositories.Preferences;
using DORLERIA.Serialization;
using DORLERIA.Streams;
using Common;
using Common.Stateful;
using static Common.DigestFormatter;
using static Common.ObjectDebugFormatter;
using static Common.StringExtensions;
using DS = DORLERIA.Repositories.Preferences.RepositoryPreferencesDataSet;

namespace DORLERIA.Repositories
{
	public class RepositoryPreferencesManager : DataSetMapper<DS>, IRepositoryPreferences
	{
		/// <summary>
		/// Session status is set on both paths, while monitor status is set only by the second
		/// constructor.
		/// </summary>
		private class UpdateEvent : WaitableEventTaskBase<int>
		{
			public RepositorySessionStatus SessionStatus { get; }
			
			public RepositoryMonitorStatus MonitorStatus { get; }
			
			public UpdateEvent(RepositorySessionStatus sessionstatus) : base() 
			{
				SessionStatus = sessionstatus ?? throw new ArgumentNullException(nameof(sessionstatus));
			}
			
			/// <summary>
			/// The session status comes from the monitor status, so UpdateWork can read
			/// SessionStatus whichever constructor built the event.
			/// </summary>
			public UpdateEvent(RepositoryMonitorStatus monitorstatus) : base() 
			{
				MonitorStatus = monitorstatus;
				SessionStatus = MonitorStatus.Session;
			}
		}
		
		private class WriteEvent : WaitableEventTaskBase<int>
		{
			public string Location { get; }
			
			public string Key { get; }
			
			public object Value { get; }
			
			public WriteEvent(string location, string settingkey, object value) : base() 
			{
				Location = location;
				Key = settingkey;
				Value = value;
			}
		}
		
		/// <summary>
		/// A null query leaves the view unfiltered, so every location row is returned.
		/// </summary>
		private class GetSettingsEvent : WaitableEventTaskBase<RepositorySettings[]>
		{
			public RepositoryQuery Query { get; }
			
			public GetSettingsEvent(RepositoryQuery query) : base() 
			{
				Query = query;
			}
		}
		
		public override IFileAccessor Accessor { get; }
		
		public RepositoryPreferencesManager(IFileAccessor accessor) : base() 
		{
			Accessor = accessor ?? throw new ArgumentNullException(nameof(accessor));
			// Each event type queued by the public methods below is bound here to the work method
			// that handles it.
			AddHandler<UpdateEvent>(e => ProcessUserRequest(e, UpdateWork));
			AddHandler<GetSettingsEvent>(e => ProcessUserRequest(e, GetSettingsWork));
			AddHandler<WriteEvent>(e => ProcessUserRequest(e, WriteWork));
		}
		
		protected bool Verbose => ClassTrace.IsTraceEnabled(typeof(RepositoryPreferencesManager));
		
		protected override bool ShowSummary => Verbose;
		
		protected override DS CreateDataSet()
		{
			return new RepositoryPreferencesDataSet();
		}
		
		public Task<RepositorySettings[]> GetSettings(RepositoryQuery? query = null)
		{
			return QueueEvent(new GetSettingsEvent(query)).Task;
		}

		/// <summary>
		/// Yields null when no row has the canonical form of the locator's location, because
		/// FirstOrDefault runs on an empty array.
		/// </summary>
		public async Task<RepositorySettings> GetSettings(IRepositoryLocator repository)
		{
			return (
				await
				GetSettings(new RepositoryQuery { Location = repository.Location })
			).FirstOrDefault();
		}

		/// <summary>
		/// Rows with a search priority of zero or less are dropped, and each remaining location is
		/// resolved through RepositoryManager.Lookup.
		/// </summary>
		public async Task<IRepositoryLocator[]> GetSearchRepositories()
		{
			var settings = await GetSettings(new RepositoryQuery { IsSearchRepository = true });
			var result = settings
				.Where(s => 0 < s.SearchPriority)
				.Select(s => RepositoryManager.Lookup(s.Location))
				.ToArray();
			return result;
		}
		
		public Task Save() => QueueEvent(new SaveEvent()).Task;
		
		public Task SetSearchPriority(IRepositoryLocator repository, int priority)
		{
			return WriteSettings (repository, nameof(RepositorySettings.SearchPriority), priority);
		}

		/// <summary>
		/// A RepositoryMonitorStatus is a separate type from the session status, so its branch
		/// builds the event that carries both.
		/// </summary>
		public Task Update(object argument)
		{
			UpdateEvent e;
			if (argument is RepositorySessionStatus sstat)
			{
				e = new UpdateEvent(sstat);
			}
			else if (argument is RepositoryMonitorStatus mstat)
			{
				e = new UpdateEvent(mstat);
			}
			else if (argument is null)
			{
				throw new ArgumentNullException(nameof(argument));
			}
			else
			{
				throw new ArgumentException($"E4936-02: {nameof(argument)} [{argument}] was not supported.");
			}
			return QueueEvent(e).Task;
		}
		
		public Task WriteSettings(IRepositoryLocator repository, string settingkey, object value)
		{
			return QueueEvent(new WriteEvent(repository.Location, settingkey, value)).Task;
		}

		/// <summary>
		/// Finds or inserts the location row, fills in what the status provides, raises priority
		/// and sets features from the advertised services, then finds or inserts the storage row
		/// when there is a storage key.
		/// </summary>
		bool UpdateWork(UpdateEvent e)
		{
			(string? location, string? displayname) location;

			var sstat = e.SessionStatus;
			var capabilities = RepositoryFeature.None;
			var defpriority = 0;

			// Pending changes are accepted first so that the final HasChanges check reflects only
			// this update.
			if (DS.HasChanges())
			{
				Warning(true, "W5156-08: dataset has changes already, accepting.");
				DS.AcceptChanges();
			}

			if (sstat is null)
			{
				Warning(true, "W5002-14: repository session status required, ignored update.");
				return true;
			}

			{	// consolidate some of the needed record variable with this if-else:

				var mstat = e.MonitorStatus;
				if (mstat is not null)
				{
					location = (mstat.Location, mstat.DisplayName);
					Trace(Verbose, $"M4936-01: repository {location.location} write [{nameof(e.MonitorStatus)}]:", ToDebugString(mstat));
				}
				else
				{
					location = (sstat.Location, null);
					Trace(Verbose, $"M4936-04: repository {location.location} write [{nameof(e.SessionStatus)}]:", ToDebugString(sstat));
				}
			}	// if (mstat is not null)

			// Rows are keyed by the canonical form, so different spellings of one location resolve
			// to the same row.
			var canonical = UriDiscriminator.GetCanonicalLocation(location.location);
			var services = sstat?.RepositoryServices;
			if (services is not null)
			{
				// With both services, People sets the priority to 10 and the publication check
				// keeps it, because 10 is not below 9. With only the publication service, the
				// priority becomes 9.
				if (services.Contains("cube/people-4981"))
				{	// the canonical people service
					defpriority = 10;
					capabilities |= RepositoryFeature.People;
				}
				if (services.Contains("quasadex:publishing:p4953-03"))
				{	// the canonical publication service
					defpriority = defpriority < 9 ? 9 : defpriority;
					capabilities |= RepositoryFeature.Publications;
				}
			}

			// Find uses the table's primary key, which is the canonical location.
			DataRow row = DS.Locations.Rows.Find(canonical);

			if (row is not null)
			{
				// nothing to change / add:
			}
			else
			{
				row = DS.Locations.NewRow();
				row[nameof(RepositorySettings.Location)] = canonical;
				DS.Locations.Rows.Add(row);

				Trace(ShowModifications, LogSeverity.Verbose, $"M4984-09: location {canonical.Quote()} inserted.");
			}

			var key = sstat?.StorageKey;

			if (key is not null)
			{
				WriteField(row, nameof(RepositorySettings.StorageKey), key);
			}

			// Blank display names are skipped so that they never overwrite a stored name.
			if (!string.IsNullOrWhiteSpace(location.displayname))
			{
				WriteField(row, nameof(RepositorySettings.DisplayName), location.displayname);
			}

			var owner = sstat?.Owner;

			if (owner is not null)
			{
				WriteField(row, "Owner", owner);
			}

			// Priority only rises. An existing priority of 20 is kept, while a row at 0 is raised
			// to 10 when the people service is advertised.
			var oldpriority = ReadFieldInt32(row, nameof(RepositorySettings.SearchPriority), optional: false);
			if((0 < defpriority) && (oldpriority < defpriority))
			{
				Trace(true, LogSeverity.Information, $"M4982-20: updating [{nameof(RepositorySettings.SearchPriority)}] for {location.location} ...");

				WriteField(row, nameof(RepositorySettings.SearchPriority), defpriority);
			}

			var oldcapab = (RepositoryFeature) ReadFieldInt32(row, "Features", optional: false);
			// The stored features are replaced by this status's set, not combined with the old
			// flags. A status with no known services leaves them as they are.
			if ((capabilities != RepositoryFeature.None) && (oldcapab != capabilities))
			{
				WriteField(row, "Features", capabilities);
			}

			// Storage rows are keyed by storage key and hold the write access and owner, so
			// locations that share a storage key also share those values.
			// A status without a storage key (its storage not installed yet) has no storage row.
			if (key is not null)
			{
				DataRow stor = DS.Storages.Rows.Find(sstat.StorageKey);

				if (stor is not null)
				{
					// nothing to change / add:
				}
				else
				{
					stor = DS.Storages.NewRow();
					stor[nameof(RepositorySettings.StorageKey)] = sstat.StorageKey;
					DS.Storages.Rows.Add(stor);

					Trace(ShowModifications, LogSeverity.Verbose, $"M4984-10: storage {sstat.StorageKey.To20String()} inserted.");
				}

				WriteField(stor, nameof(RepositorySettings.CanWrite), sstat.CanWrite());
				WriteField(stor, "Owner", sstat.Owner);
			}

			// DataSetModifiedEvent is queued only when this update changed a row, so repeated
			// identical statuses queue nothing.
			if (DS.HasChanges())
			{
				DS.AcceptChanges();
				QueueEvent(new DataSetModifiedEvent());
			}

			return true;
		}

		/// <summary>
		/// The event's key names the column to set. A location with no row throws
		/// FileNotFoundException, and no row is created.
		/// </summary>
		bool WriteWork(WriteEvent e)
		{
			DataRow row = DS.Locations.Rows.Find(UriDiscriminator.GetCanonicalLocation(e.Location));

			if (row is not null)
			{
				row[e.Key] = e.Value;
			}
			else
			{
				throw new FileNotFoundException("E4842-07: repository settings record not found.");
			}

			// Only the Locations table is accepted here, because the write touches only that
			// table.
			DS.Locations.AcceptChanges();
			QueueEvent(new DataSetModifiedEvent());

			return true;
		}
		
		bool GetSettingsWork(GetSettingsEvent e)
		{
			var query = e.Query;
			var table = new DataView(DS.Locations);

			// Of the query's fields, only Location is applied as a filter here.
			var location = query?.Location;
			if (location is not null)
			{
				// The location is quoted for the filter expression, and matched in the canonical
				// form that keys the rows.
				table.RowFilter = nameof(RepositorySettings.Location) + " = " + UriDiscriminator.GetCanonicalLocation(location).Quote(QuoteFormat.Apostrophe);
			}
			else
			{
			}

			e.Result = (
				from r in table.Cast<DataRowView>()
				select ConvertSettings (r.Row)
			).ToArray();
			
			return true;
		}

		/// <summary>
		/// Maps one location row to settings and takes CanWrite from the storage row that shares
		/// its storage key.
		/// </summary>
		RepositorySettings ConvertSettings(DataRow lrow)
		{
			var settings = new RepositorySettings();
			{
				settings.Location = lrow[nameof(settings.Location)] as string;
				settings.StorageKey = lrow[nameof(settings.StorageKey)] as byte[];
				settings.SearchPriority = ReadFieldInt32(lrow, key: nameof(settings.SearchPriority), optional: false);
				settings.SearchFeatures = (RepositoryFeature) ReadFieldInt32(lrow, "Features", optional: false);
				settings.DisplayName = lrow[nameof(settings.DisplayName)] as string;
				// LastStatus is set only when the column holds a DateTime, so a DBNull value
				// leaves it at its default.
				if (lrow["LastServerTimestamp"] is DateTime date)
				{
					settings.LastStatus = date;
				}
			}
			// When no storage row matches, CanWrite keeps its default value.
			var stor = DS.Storages.Rows.Find(settings.StorageKey);
			if (stor is not null)
			{
				settings.CanWrite = (bool) stor[nameof(settings.CanWrite)]; 
			}
			return settings;	
		}
	}
}
