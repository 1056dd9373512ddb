create function CUBE_P_JobSchedule(
  "Timestamp" timestamp default null, "JobType" text default null, "SubjectID" integer default null,
  "JobParameters" text default null)
returns setof refcursor language plpgsql as $$
begin
  -- A job is due now; one still pending of the same type and subject is not added twice.
  insert into CUBE_JOB (JobType, SubjectID, JobParameters, DueTime, CreatedTime)
    select "JobType", coalesce("SubjectID", 0), "JobParameters", "Timestamp", "Timestamp"
    where not exists (select 1 from CUBE_JOB where JobType = "JobType" and SubjectID = coalesce("SubjectID", 0)
      and Disposition is null and JobParameters is not distinct from "JobParameters");
end $$
