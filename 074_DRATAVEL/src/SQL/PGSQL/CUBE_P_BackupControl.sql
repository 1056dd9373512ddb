create function CUBE_P_BackupControl(
  "Action" text default null, "Timestamp" timestamp default null, "BackupID" integer default null,
  "BackupLabel" text default null, "MediaURI" text default null, "Disposition" integer default null,
  "ErrorMessage" text default null)
returns setof refcursor language plpgsql as $$
begin
end $$
