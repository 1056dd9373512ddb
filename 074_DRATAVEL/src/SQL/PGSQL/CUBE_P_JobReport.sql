create function CUBE_P_JobReport(
  "Timestamp" timestamp default null, "JobID" integer default null, "Disposition" integer default null,
  "ErrorMessage" text default null)
returns setof refcursor language plpgsql as $$
begin
end $$
