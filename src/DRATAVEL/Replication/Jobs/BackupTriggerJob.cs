using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DRATAVEL.Data;
using DRATAVEL.Jobs;


namespace DRATAVEL.Replication.Jobs
{
	/// <summary>
	/// Job that triggers backup replication processing.
	/// </summary>
	public class BackupTriggerJob : ICUBE4453Job
	{
		/// <summary>
		/// Shared across all instances; reflects the latest run, true when no backup was Ready.
		/// </summary>
		public static bool NoActiveJobs { get; private set; }

		public Task Execute(JobContext jc)
		{
			// Materialized once so the Any check and the scheduling loop see the same set.
			IEnumerable<BackupStatus> backups = jc.Database.BackupListing().Where(s => s.Disposition == BackupDisposition.Ready).ToList();

			if (! backups.Any())
			{
				if (! NoActiveJobs)
				{
					NoActiveJobs = true;
				}
			}
			else
			{
				NoActiveJobs = false;
			}

			//
			// In any case, EVERY accepted backup gets a new Job!
			//
			foreach (var backup in backups)
			{
				// Ready backups are not marked here, so one still Ready on the next run is
				// scheduled again.
				jc.Database.JobSchedule(new JobParameters()
				{
					SubjectID = backup.BackupID,
					JobType = "BackupReplicationJob"
				});
			}

			return Task.FromResult(0);
		}
	}
}
