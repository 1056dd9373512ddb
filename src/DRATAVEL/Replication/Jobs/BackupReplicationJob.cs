/*
 * Runs one backup: it finds the record named by the job's subject ID, backs up through the
 * database's connection factory to the file at the record's media URI, and reports Completed, or
 * logs a warning and reports Failed.
 */
using System;
using System.Threading.Tasks;
using DRATAVEL.Data;
using DRATAVEL.Jobs;
using DRATAVEL.SQL.Abstract;
using Common;

namespace DRATAVEL.Replication.Jobs
{
	/// <summary>
	/// Job that invokes backup processing.
	/// </summary>
	class BackupReplicationJob : ICUBE4453Job
	{
		public async Task Execute(JobContext jc)
		{
			int backupid = jc.Status.SubjectID;
			// If the database is not a connection source, cs is null; the backup call then throws
			// inside the try, and the record is marked Failed.
			var cs = jc.Database as IDatabaseConnectionSource;
			var status = jc.Database.BackupInquiry(backupid, null);

			try
			{
				//
				// Invoke the backup.
				//
				var bup = await BackupFileManager.OpenFile(status.MediaURI, null);
				await BackupOperations.Backup(cs.ConnectionFactory, bup, null);
				//
				// Update the record
				//
				jc.Database.BackupReport(backupid, BackupDisposition.Completed, null);
			}
			catch (Exception X)
			{
				Log.CreateWarning()
					.WithHeader($"W4715-09: CUBE backup replication error: {X.Message}")
					.WithExceptionData(X)
					.Submit();
				jc.Database.BackupReport(backupid, BackupDisposition.Failed, X);
			}
		}
	}
}
