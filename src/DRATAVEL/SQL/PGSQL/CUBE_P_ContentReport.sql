create function CUBE_P_ContentReport(
  "UserName" text default null, "Timestamp" timestamp default null, "Action" text default null,
  "ContentKey" bytea default null, "ContentKey20" text default null, "ContentLength" bigint default null,
  "ContainerURI" text default null, "ContainerKind" integer default null, "Content" bytea default null)
returns setof refcursor language plpgsql as $$
declare
  r refcursor;
  v_time timestamp := coalesce("Timestamp", now() at time zone 'utc');
  v_containerid integer;
begin
  -- Installed: the stream lies in the container; Cleanup: it was removed from its container;
  -- ReplicationWrite: a replicated content, possibly inline.
  if "ContainerURI" is not null then
    insert into CUBE_CONTENT_CONTAINER (ContainerURI, Kind, CreatedTime) values ("ContainerURI", coalesce("ContainerKind", 1), v_time)
      on conflict (ContainerURI) do nothing;
    select ContainerID into v_containerid from CUBE_CONTENT_CONTAINER where ContainerURI = "ContainerURI";
  end if;
  insert into CUBE_CONTENT (ContentKey, ContentKey20, ContentLength, ContainerID, Content, LastEvent, CreatedTime, ModifiedTime)
    values ("ContentKey", "ContentKey20", "ContentLength", v_containerid, "Content", "Action", v_time, v_time)
    on conflict (ContentKey) do update set
      ContentLength = coalesce(excluded.ContentLength, CUBE_CONTENT.ContentLength),
      ContainerID = case when "Action" = 'Cleanup' then null else coalesce(excluded.ContainerID, CUBE_CONTENT.ContainerID) end,
      Content = coalesce(excluded.Content, CUBE_CONTENT.Content),
      LastEvent = excluded.LastEvent, ModifiedTime = excluded.ModifiedTime;
  -- ContentStatus (103) by name
  open r for select 103 as "RecordType", c.ContentID as "ContentID", c.ContentKey as "ContentKey",
      coalesce(c.ContentLength, 0) as "ContentLength", k.ContainerURI as "ContainerURI"
    from CUBE_CONTENT c left join CUBE_CONTENT_CONTAINER k on k.ContainerID = c.ContainerID
    where c.ContentKey = "ContentKey";
  return next r;
end $$
