-- Placeholder until the replication procedures are written: does nothing.
create function DORLERIA_P_ReplicationSetup(
  "Timestamp" timestamp default null, "CollectionURI" text default null, "RepositoryURI" text default null,
  "CollectionManifest" bytea default null, "ManifestKey" bytea default null, "IsDisabled" boolean default false)
returns setof refcursor language plpgsql as $$
begin
  return;
end $$
