create function DORLERIA_P_Replication_PULL(
  "CollectionURI" text default null, "UseAggregate" integer default 0, "RecordCountLimit" integer default 20,
  "RepositoryURI" text default null, "LastRTS" timestamp default null)
returns setof refcursor language plpgsql as $$
declare
  r refcursor;
  v_collectionid integer;
  v_repositoryid integer;
  v_lastrts timestamp;
begin
  select CollectionID into v_collectionid from DORLERIA_COLLECTION where CollectionURI = "CollectionURI";
  select RepositoryID into v_repositoryid from DORLERIA_REPOSITORY where RepositoryURI = "RepositoryURI";
  -- pending: written after the last stream replicated to the repository (or after LastRTS)
  select coalesce("LastRTS", (select LastReplicatedRTS from DORLERIA_REPLICATION
      where CollectionID = v_collectionid and RepositoryID = v_repositoryid)) into v_lastrts;
  -- the streams of the collection's change-sets in write order, but not those of change-sets the
  -- repository itself brought, nor, with aggregation, those an aggregate absorbed (but the contents
  -- the aggregate registered again)
  open r for select 1, s.RTS, s.ContentClass, t.ContentKey, l.StreamLocator, cs.ChangeSetIdentifier, cs.ChangeSetTime, u.UserName
    from DORLERIA_STREAM_REPOSITORY s
      join DORLERIA_CONTENT t on t.ContentID = s.ContentID
      join DORLERIA_STREAM_LOCATOR l on l.LocatorID = s.LocatorID
      join DORLERIA_CHANGE_SET cs on cs.ChangeSetID = s.ChangeSetID
      join DORLERIA_USER u on u.UserID = cs.UserID
    where s.CollectionID = v_collectionid and (v_lastrts is null or v_lastrts < s.RTS)
      and cs.OriginalRepositoryID is distinct from v_repositoryid
      and ("UseAggregate" = 0 or cs.AggregatedBy is null or 1 = s.IsAggregated)
    order by s.RTS
    limit "RecordCountLimit";
  return next r;
end $$
