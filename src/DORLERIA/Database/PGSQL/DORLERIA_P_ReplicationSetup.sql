create function DORLERIA_P_ReplicationSetup(
  "Timestamp" timestamp default null, "CollectionURI" text default null, "RepositoryURI" text default null,
  "CollectionManifest" bytea default null, "ManifestKey" bytea default null, "IsDisabled" boolean default false)
returns setof refcursor language plpgsql as $$
declare
  v_repositoryid integer;
begin
  insert into DORLERIA_REPOSITORY (RepositoryURI, CreatedTime) values ("RepositoryURI", localtimestamp)
    on conflict (RepositoryURI) do update set RepositoryURI = excluded.RepositoryURI
    returning RepositoryID into v_repositoryid;
  -- the collection's replication to the repository; a new bind replaces the manifest, keeps the times
  insert into DORLERIA_REPLICATION (CollectionID, RepositoryID, CollectionManifest, ManifestKey, IsDisabled, CreatedTime, ModifiedTime)
    select CollectionID, v_repositoryid, "CollectionManifest", "ManifestKey", coalesce("IsDisabled", false), "Timestamp", "Timestamp"
      from DORLERIA_COLLECTION where CollectionURI = "CollectionURI"
    on conflict (CollectionID, RepositoryID) do update set CollectionManifest = excluded.CollectionManifest,
      ManifestKey = excluded.ManifestKey, IsDisabled = excluded.IsDisabled, ModifiedTime = excluded.ModifiedTime;
end $$
