create function DORLERIA_P_CollectionRegister(
  "UserName" text default null, "CollectionURI" text default null, "DisplayName" text default null,
  "IncarnationTime" timestamp default null, "InstanceKey" bytea default null)
returns setof refcursor language plpgsql as $$
declare
  r refcursor;
  v_userid integer;
  v_id integer;
  v_inserted integer;
begin
  if "UserName" is not null then
    insert into DORLERIA_USER (UserName, CreatedTime) values ("UserName", localtimestamp)
      on conflict (UserName) do update set UserName = excluded.UserName
      returning UserID into v_userid;
  end if;
  -- a collection keeps its first incarnation; the latest instance key and display name are kept
  insert into DORLERIA_COLLECTION (CollectionURI, DisplayName, UserID, IncarnationTime, InstanceKey, ModifiedTime)
    values ("CollectionURI", "DisplayName", v_userid, "IncarnationTime", "InstanceKey", "IncarnationTime")
    on conflict (CollectionURI) do update set InstanceKey = excluded.InstanceKey, ModifiedTime = excluded.ModifiedTime,
      DisplayName = coalesce(excluded.DisplayName, DORLERIA_COLLECTION.DisplayName)
    returning CollectionID, (xmax = 0)::integer into v_id, v_inserted;
  -- registration: tag, ID, disposition (1 inserted)
  open r for select 1, v_id, v_inserted;
  return next r;
end $$
