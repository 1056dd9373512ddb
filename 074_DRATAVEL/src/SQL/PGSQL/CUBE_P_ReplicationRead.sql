create function CUBE_P_ReplicationRead(
  "Action" text default null, "RTSAfter" timestamp default null, "RTSBefore" timestamp default null,
  "RID" integer default null, "MaxCount" integer default null, "EntityKind" text default null,
  "EntityKey" bytea default null)
returns setof refcursor language plpgsql as $$
declare
  header refcursor;
  trailer refcursor;
begin
  -- ReplicationHeader (300) by name: the frame of this storage after RTSAfter
  open header for select 300 as "RecordType", (select ValueKey from CUBE_CONFIGURATION where ConfigurationKey = 'StorageKey') as "StorageKey",
      coalesce("RID", 0) as "RID", true as "IsEffective", "RTSAfter" is null as "IsFirstHeader", "RTSAfter" as "AfterRTS";
  return next header;
  -- the records of the frame (anchors, attachments, retentions, signatures, policies, access): PULL's part
  -- ReplicationTrailer (349) by name
  open trailer for select 349 as "RecordType", coalesce("RID", 0) as "RID", "RTSAfter" as "LastRTS", true as "IsEffective";
  return next trailer;
end $$
