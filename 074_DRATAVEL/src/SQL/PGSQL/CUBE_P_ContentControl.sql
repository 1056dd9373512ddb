create function CUBE_P_ContentControl(
  "UserName" text default null, "Timestamp" timestamp default null, "Action" text default null,
  "IterationKey" integer default null, "RowCountLimit" integer default null, "ContentKey" bytea default null,
  "URI" text default null, "Kind" integer default null)
returns setof refcursor language plpgsql as $$
declare
  r refcursor;
begin
  if "Action" = 'ContainerRegister' then
    -- ContentContainerStatus (360) by name: the registered container
    insert into CUBE_CONTENT_CONTAINER (ContainerURI, Kind, CreatedTime) values ("URI", coalesce("Kind", 1), coalesce("Timestamp", now() at time zone 'utc'))
      on conflict (ContainerURI) do nothing;
    open r for select 360 as "RecordType", ContainerID as "ContainerID", ContainerURI as "ContainerURI", Kind as "Kind"
      from CUBE_CONTENT_CONTAINER where ContainerURI = "URI";
    return next r;
  elsif "Action" = 'ContainerListing' then
    open r for select 360 as "RecordType", ContainerID as "ContainerID", ContainerURI as "ContainerURI", Kind as "Kind"
      from CUBE_CONTENT_CONTAINER order by ContainerID;
    return next r;
  elsif "Action" = 'ContentListing' then
    -- ContentStatus (103) by name, a page of the streams (contents not kept inline) after
    -- IterationKey in ContentID order
    open r for select 103 as "RecordType", c.ContentID as "ContentID", c.ContentKey as "ContentKey",
        coalesce(c.ContentLength, 0) as "ContentLength", k.ContainerURI as "ContainerURI"
      from CUBE_CONTENT c left join CUBE_CONTENT_CONTAINER k on k.ContainerID = c.ContainerID
      where c.ContentID > coalesce("IterationKey", 0) and c.Content is null order by c.ContentID limit "RowCountLimit";
    return next r;
  elsif "Action" = 'ContentInfo' then
    -- ContentInfo: the background jobs' action
    null;
  else
    open r for select 900, 'E4729-15: CUBE content action ' || coalesce("Action", 'null') || ' was not supported.';
    return next r;
  end if;
end $$
