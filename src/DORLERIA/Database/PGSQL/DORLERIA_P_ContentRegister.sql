create function DORLERIA_P_ContentRegister("ContentKey" bytea default null, "ContentLength" bigint default null)
returns setof refcursor language plpgsql as $$
declare
  r refcursor;
  v_id integer;
  v_inserted integer;
begin
  insert into DORLERIA_CONTENT (ContentKey, ContentLength, CreatedTime) values ("ContentKey", "ContentLength", localtimestamp)
    on conflict (ContentKey) do update set ContentLength = coalesce(excluded.ContentLength, DORLERIA_CONTENT.ContentLength)
    returning ContentID, (xmax = 0)::integer into v_id, v_inserted;
  -- registration: tag, ID, disposition (1 inserted)
  open r for select 1, v_id, v_inserted;
  return next r;
end $$
