create function DORLERIA_P_ReplicationQuery("CollectionURI" text default null, "RepositoryURI" text default null)
returns setof refcursor language plpgsql as $$
declare
  r refcursor;
begin
  -- SetupResult (1) per collection and repository, ordered by collection (the reader groups a
  -- collection's rows); the last change is the newest stream the collection registered
  open r for select 1, c.CollectionURI, p.RepositoryURI, x.LastReplicatedRTS,
      (select max(s.RTS) from DORLERIA_STREAM_REPOSITORY s where s.CollectionID = c.CollectionID),
      x.LastReceivedAT, coalesce(c.InstanceKey, x.ManifestKey)
    from DORLERIA_REPLICATION x
      join DORLERIA_COLLECTION c on c.CollectionID = x.CollectionID
      join DORLERIA_REPOSITORY p on p.RepositoryID = x.RepositoryID
    where ("CollectionURI" is null or c.CollectionURI = "CollectionURI")
      and ("RepositoryURI" is null or p.RepositoryURI = "RepositoryURI")
    order by c.CollectionURI, p.RepositoryURI;
  return next r;
end $$
