create function DORLERIA_P_CollectionRead(
  "CollectionURI" text default null, "ItemPathPrefix" text default '', "IncludeDeleted" integer default 0,
  "MinDepth" integer default 0, "MaxDepth" integer default 256, "TrimLength" integer default 0)
returns setof refcursor language plpgsql as $$
declare
  r refcursor;
begin
  -- the present change of each item under the prefix, MinDepth <= depth <= MaxDepth, the prefix's
  -- first TrimLength characters (and their separator) trimmed; parents before their children
  open r for select 11, case when 0 < "TrimLength" then substr(n.ItemPath, "TrimLength" + 2) else n.ItemPath end,
      c.Kind, c.IncarnationTime, c.ChangeTime, c.ContentKey, s.RepositoryURI, s.StreamLocator, u.UserName,
      c.FileSize, c.ContainerTime, c.RTS, n.Depth, s.IsAggregated
    from DORLERIA_COLLECTION k
    join DORLERIA_NAME n on n.CollectionID = k.CollectionID
    cross join lateral (select * from DORLERIA_CHANGE c where c.NameID = n.NameID order by c.ChangeTime desc, c.ChangeID desc limit 1) c
    join DORLERIA_CHANGE_SET cs on cs.ChangeSetID = c.ChangeSetID
    join DORLERIA_USER u on u.UserID = cs.UserID
    left join lateral (select p.RepositoryURI, l.StreamLocator, sr.IsAggregated from DORLERIA_CONTENT t
        join DORLERIA_STREAM_REPOSITORY sr on sr.ContentID = t.ContentID and sr.CollectionID = k.CollectionID
        join DORLERIA_STREAM_LOCATOR l on l.LocatorID = sr.LocatorID
        join DORLERIA_REPOSITORY p on p.RepositoryID = sr.RepositoryID
        where t.ContentKey = c.ContentKey order by sr.RTS desc limit 1) s on true
    where k.CollectionURI = "CollectionURI"
      and (coalesce("ItemPathPrefix", '') = '' or n.ItemPath = "ItemPathPrefix" or left(n.ItemPath, length("ItemPathPrefix") + 1) = "ItemPathPrefix" || '/')
      and n.Depth between "MinDepth" and "MaxDepth"
      and (0 <> "IncludeDeleted" or c.Kind <> 4)
    order by replace(n.ItemPath, '/', chr(1)) collate "C";
  return next r;
end $$
