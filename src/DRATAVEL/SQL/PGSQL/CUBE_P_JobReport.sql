create function CUBE_P_JobReport(
  "Timestamp" timestamp default null, "JobID" integer default null, "Disposition" integer default null,
  "ErrorMessage" text default null)
returns setof refcursor language plpgsql as $$
begin
  update CUBE_JOB set Disposition = "Disposition", ErrorMessage = "ErrorMessage", ReportTime = "Timestamp"
    where JobID = "JobID";
  insert into CUBE_JOB_HISTORY (JobID, JobType, SubjectID, Disposition, ErrorMessage, ReportTime)
    select JobID, JobType, SubjectID, "Disposition", "ErrorMessage", "Timestamp" from CUBE_JOB where JobID = "JobID";
end $$
