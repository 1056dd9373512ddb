create function DORLERIA_P_StreamRegister(
  "ContentKey" bytea default null, "ContentLength" bigint default null,
  "StreamLocator" bytea default null, "LocatorDigest" bytea default null)
returns setof refcursor language plpgsql as $$
declare
  r refcursor;
  v_contentid integer;
  v_id integer;
  v_inserted integer;
begin
  insert into DORLERIA_CONTENT (ContentKey, ContentLength, CreatedTime) values ("ContentKey", "ContentLength", localtimestamp)
    on conflict (ContentKey) do update set ContentLength = coalesce(excluded.ContentLength, DORLERIA_CONTENT.ContentLength)
    returning ContentID into v_contentid;
  insert into DORLERIA_STREAM_LOCATOR (LocatorDigest, StreamLocator, ContentID) values ("LocatorDigest", "StreamLocator", v_contentid)
    on conflict (LocatorDigest) do update set ContentID = excluded.ContentID
    returning LocatorID, (xmax = 0)::integer into v_id, v_inserted;
  -- registration: tag, ID (of the locator), disposition (1 inserted)
  open r for select 1, v_id, v_inserted;
  return next r;
end $$
