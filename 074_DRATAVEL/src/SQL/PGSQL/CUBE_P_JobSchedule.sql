create function CUBE_P_JobSchedule(
  "Timestamp" timestamp default null, "JobType" text default null, "SubjectID" integer default null,
  "JobParameters" text default null)
returns setof refcursor language plpgsql as $$
begin
end $$
