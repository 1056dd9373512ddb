create function CUBE_P_JobFetch("Timestamp" timestamp default null, "After" timestamp default null, "MaxCount" integer default null)
returns setof refcursor language plpgsql as $$
declare
  r refcursor;
begin
  -- JobStatus (109): JobID, JobType, DueTime, JobParameters, SubjectID of the pending jobs due
  -- after the last one fetched, in due-time order
  open r for select 109, JobID, JobType::text, DueTime, JobParameters, SubjectID from CUBE_JOB
    where Disposition is null and DueTime > "After" and DueTime <= "Timestamp"
    order by DueTime, JobID limit "MaxCount";
  return next r;
end $$
