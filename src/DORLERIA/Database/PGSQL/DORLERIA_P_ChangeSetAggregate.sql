create function DORLERIA_P_ChangeSetAggregate(
  "Action" text default null, "CollectionURI" text default null, "ChangeSetID" integer default 0,
  "LimitOfRecords" integer default null, "AggregatedBy" integer default null)
returns setof refcursor language plpgsql as $$
declare
  r refcursor;
begin
  if "Action" = 'read-pending' then
    -- change-sets after ChangeSetID, neither aggregates nor aggregated nor pulled from a repository
    -- (an aggregate of those would go back to it as new), in ascending order
    open r for select cs.ChangeSetID, u.UserName from DORLERIA_CHANGE_SET cs
      join DORLERIA_COLLECTION k on k.CollectionID = cs.CollectionID
      join DORLERIA_USER u on u.UserID = cs.UserID
      where k.CollectionURI = "CollectionURI" and "ChangeSetID" < cs.ChangeSetID and 0 = cs.IsAggregate and cs.AggregatedBy is null
        and cs.OriginalRepositoryID is null
      order by cs.ChangeSetID limit "LimitOfRecords";
    return next r;
  elsif "Action" = 'read-changes' then
    -- the change-set's changes, as CollectionRead gives them
    open r for select 11, n.ItemPath, c.Kind, c.IncarnationTime, c.ChangeTime, c.ContentKey, s.RepositoryURI, s.StreamLocator,
        u.UserName, c.FileSize, c.ContainerTime, c.RTS, n.Depth, s.IsAggregated
      from DORLERIA_CHANGE c
      join DORLERIA_NAME n on n.NameID = c.NameID
      join DORLERIA_CHANGE_SET cs on cs.ChangeSetID = c.ChangeSetID
      join DORLERIA_USER u on u.UserID = cs.UserID
      left join lateral (select p.RepositoryURI, l.StreamLocator, sr.IsAggregated from DORLERIA_CONTENT t
          join DORLERIA_STREAM_REPOSITORY sr on sr.ContentID = t.ContentID and sr.CollectionID = cs.CollectionID
          join DORLERIA_STREAM_LOCATOR l on l.LocatorID = sr.LocatorID
          join DORLERIA_REPOSITORY p on p.RepositoryID = sr.RepositoryID
          where t.ContentKey = c.ContentKey order by sr.RTS desc limit 1) s on true
      where c.ChangeSetID = "ChangeSetID"
      order by replace(n.ItemPath, '/', chr(1)) collate "C";
    return next r;
  elsif "Action" = 'discard-change-set' then
    update DORLERIA_CHANGE_SET cs set AggregatedBy = "AggregatedBy"
      from DORLERIA_COLLECTION k
      where k.CollectionID = cs.CollectionID and k.CollectionURI = "CollectionURI" and cs.ChangeSetID = "ChangeSetID";
  else
    raise exception 'E4930-07: aggregate action % was not supported.', "Action";
  end if;
end $$
