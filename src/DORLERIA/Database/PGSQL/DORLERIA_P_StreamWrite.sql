create function DORLERIA_P_StreamWrite(
  "Timestamp" timestamp default null, "CollectionID" integer default null, "RepositoryURI" text default null,
  "ContentKey" bytea default null, "ContentLength" bigint default null, "StreamLocator" bytea default null,
  "LocatorDigest" bytea default null, "ChangeSet" integer default null, "ContentClass" integer default 0,
  "IsAggregated" integer default 0)
returns setof refcursor language plpgsql as $$
declare
  r refcursor;
  v_repositoryid integer;
  v_contentid integer;
  v_locatorid integer;
  v_id integer;
  v_inserted integer;
begin
  insert into DORLERIA_REPOSITORY (RepositoryURI, CreatedTime) values (coalesce("RepositoryURI", '.'), localtimestamp)
    on conflict (RepositoryURI) do update set RepositoryURI = excluded.RepositoryURI
    returning RepositoryID into v_repositoryid;
  insert into DORLERIA_CONTENT (ContentKey, ContentLength, CreatedTime) values ("ContentKey", "ContentLength", localtimestamp)
    on conflict (ContentKey) do update set ContentLength = coalesce(excluded.ContentLength, DORLERIA_CONTENT.ContentLength)
    returning ContentID into v_contentid;
  insert into DORLERIA_STREAM_LOCATOR (LocatorDigest, StreamLocator, ContentID) values ("LocatorDigest", "StreamLocator", v_contentid)
    on conflict (LocatorDigest) do update set ContentID = excluded.ContentID
    returning LocatorID into v_locatorid;
  -- change-set 0: none known
  insert into DORLERIA_STREAM_REPOSITORY (CollectionID, ChangeSetID, ContentID, LocatorID, RepositoryID, ContentClass, IsAggregated, RTS)
    values ("CollectionID", nullif("ChangeSet", 0), v_contentid, v_locatorid, v_repositoryid, coalesce("ContentClass", 0), coalesce("IsAggregated", 0), coalesce("Timestamp", localtimestamp))
    on conflict (CollectionID, LocatorID, RepositoryID) do update set IsAggregated = excluded.IsAggregated
    returning StreamID, (xmax = 0)::integer into v_id, v_inserted;
  -- registration: tag, ID, disposition (1 inserted)
  open r for select 1, v_id, v_inserted;
  return next r;
end $$
