create function CUBE_P_JobSchedule(
  "Timestamp" timestamp default null, "JobType" text default null, "SubjectID" integer default null,
  "JobParameters" text default null)
returns setof refcursor language plpgsql as $$
begin
  -- a job due now
  insert into CUBE_JOB (JobType, SubjectID, JobParameters, DueTime, CreatedTime)
    values ("JobType", coalesce("SubjectID", 0), "JobParameters", "Timestamp", "Timestamp");
end $$
