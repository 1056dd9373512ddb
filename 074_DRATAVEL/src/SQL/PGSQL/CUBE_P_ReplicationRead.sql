create function CUBE_P_ReplicationRead(
  "Action" text default null, "RTSAfter" timestamp default null, "RTSBefore" timestamp default null,
  "RID" integer default null, "MaxCount" integer default null, "EntityKind" text default null,
  "EntityKey" bytea default null)
returns setof refcursor language plpgsql as $$
begin
end $$
