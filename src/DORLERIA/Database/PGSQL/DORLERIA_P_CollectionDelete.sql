create function DORLERIA_P_CollectionDelete("CollectionURI" text default null)
returns setof refcursor language plpgsql as $$
declare
  r refcursor;
  v_id integer;
begin
  select CollectionID into v_id from DORLERIA_COLLECTION where CollectionURI = "CollectionURI";
  delete from DORLERIA_CHANGE where NameID in (select NameID from DORLERIA_NAME where CollectionID = v_id);
  delete from DORLERIA_NAME where CollectionID = v_id;
  delete from DORLERIA_STREAM_REPOSITORY where CollectionID = v_id;
  delete from DORLERIA_REPLICATION where CollectionID = v_id;
  delete from DORLERIA_CHANGE_SET where CollectionID = v_id;
  delete from DORLERIA_COLLECTION where CollectionID = v_id;
  -- registration: tag, ID, disposition (0: none deleted)
  open r for select 1, coalesce(v_id, 0), case when v_id is null then 0 else 1 end;
  return next r;
end $$
