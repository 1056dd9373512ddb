create function DORLERIA_P_ChangeWrite(
  "UserName" text default null, "Timestamp" timestamp default null, "CollectionID" integer default null,
  "ChangeSet" integer default null, "ContainerTime" timestamp default null, "ContainerPath" text default null,
  "ItemName" text default null, "Depth" integer default null, "Kind" integer default null,
  "IncarnationTime" timestamp default null, "ChangeTime" timestamp default null,
  "ContentKey" bytea default null, "FileSize" bigint default null)
returns setof refcursor language plpgsql as $$
declare
  r refcursor;
  v_path text := case when coalesce("ContainerPath", '') = '' then "ItemName" else "ContainerPath" || '/' || "ItemName" end;
  v_nameid integer;
  v_id integer;
  v_inserted integer := 0;
begin
  insert into DORLERIA_NAME (CollectionID, ItemPath, ContainerPath, ItemName, Depth)
    values ("CollectionID", v_path, coalesce("ContainerPath", ''), "ItemName", "Depth")
    on conflict (CollectionID, ItemPath) do update set Depth = excluded.Depth
    returning NameID into v_nameid;
  -- the same change (kind, incarnation and change time of the item) is stored once; a path element
  -- (kind 1 any, or 0 unset) stands for the item's present change, made a directory if there is none
  select ChangeID into v_id from DORLERIA_CHANGE
    where NameID = v_nameid and Kind = "Kind" and IncarnationTime = "IncarnationTime" and ChangeTime = "ChangeTime";
  if v_id is null and "Kind" in (0, 1) then
    select ChangeID into v_id from (select ChangeID, Kind from DORLERIA_CHANGE where NameID = v_nameid
      order by ChangeTime desc, ChangeID desc limit 1) c where c.Kind <> 4;
  end if;
  if v_id is null then
    insert into DORLERIA_CHANGE (ChangeSetID, NameID, Kind, ContainerTime, IncarnationTime, ChangeTime, ContentKey, FileSize, RTS)
      values ("ChangeSet", v_nameid, case when "Kind" in (0, 1) then 2 else "Kind" end, "ContainerTime", "IncarnationTime", "ChangeTime", "ContentKey", "FileSize", coalesce("Timestamp", localtimestamp))
      returning ChangeID into v_id;
    v_inserted := 1;
  end if;
  -- registration: tag, ID, disposition (1 inserted), the times as stored
  open r for select 1, ChangeID, v_inserted, IncarnationTime, ChangeTime from DORLERIA_CHANGE where ChangeID = v_id;
  return next r;
end $$
