create function CUBE_P_BackupControl(
  "Action" text default null, "Timestamp" timestamp default null, "BackupID" integer default null,
  "BackupLabel" text default null, "MediaURI" text default null, "Disposition" integer default null,
  "ErrorMessage" text default null)
returns setof refcursor language plpgsql as $$
declare
  r refcursor;
begin
  if "Action" = 'setup' then
    -- registers the backup of a label (its media and disposition)
    insert into CUBE_BACKUP (BackupLabel, MediaURI, Disposition, CreatedTime, ModifiedTime)
      values ("BackupLabel", "MediaURI", coalesce("Disposition", 0), "Timestamp", "Timestamp")
      on conflict (BackupLabel) do update set MediaURI = excluded.MediaURI, Disposition = excluded.Disposition,
        ModifiedTime = excluded.ModifiedTime, ErrorMessage = null;
  end if;
  if "Action" in ('setup', 'inquiry') then
    -- BackupStatus (350) by name
    open r for select 350 as "RecordType", BackupID as "BackupID", BackupLabel::text as "BackupLabel", MediaURI as "MediaURI",
        Disposition as "Disposition", ModifiedTime as "Timestamp"
      from CUBE_BACKUP where BackupID = "BackupID" or BackupLabel = "BackupLabel";
    return next r;
  elsif "Action" = 'listing' then
    -- every registered backup (BackupStatus, 350, by name), for the backup trigger job
    open r for select 350 as "RecordType", BackupID as "BackupID", BackupLabel::text as "BackupLabel", MediaURI as "MediaURI",
        Disposition as "Disposition", ModifiedTime as "Timestamp"
      from CUBE_BACKUP order by BackupID;
    return next r;
  elsif "Action" = 'report' then
    -- the outcome of a backup run (Completed or Failed, with its error)
    update CUBE_BACKUP set Disposition = "Disposition", ErrorMessage = "ErrorMessage", ModifiedTime = "Timestamp"
      where BackupID = "BackupID";
  else
    open r for select 900, 'E4715-11: CUBE backup action ' || coalesce("Action", 'null') || ' was not supported.';
    return next r;
  end if;
end $$
