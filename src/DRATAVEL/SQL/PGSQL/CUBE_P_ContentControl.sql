create function CUBE_P_ContentControl(
  "UserName" text default null, "Timestamp" timestamp default null, "Action" text default null,
  "IterationKey" integer default null, "RowCountLimit" integer default null, "ContentKey" bytea default null,
  "URI" text default null, "Kind" integer default null)
returns setof refcursor language plpgsql as $$
declare
  r refcursor;
  b refcursor;
  h refcursor;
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
    -- ContentStatus (103) by name of the content by its ID (IterationKey) or key, the anchors whose
    -- attachments refer to it (ContentBinding, 114, by name) and the active retentions that hold
    -- it, itself or one of those anchors or attachments (RetentionStatus, 102, by position)
    open r for select 103 as "RecordType", c.ContentID as "ContentID", c.ContentKey as "ContentKey",
        coalesce(c.ContentLength, 0) as "ContentLength", k.ContainerURI as "ContainerURI"
      from CUBE_CONTENT c left join CUBE_CONTENT_CONTAINER k on k.ContainerID = c.ContainerID
      where c.ContentID = "IterationKey" or c.ContentKey = "ContentKey";
    return next r;
    open b for select 114 as "RecordType", a.AnchorKey as "AnchorKey", t.AttachmentKey as "AttachmentKey"
      from CUBE_CONTENT c join CUBE_ATTACHMENT t on t.ContentKey = c.ContentKey join CUBE_ANCHOR a on a.AnchorID = t.AnchorID
      where (c.ContentID = "IterationKey" or c.ContentKey = "ContentKey") and t.DeleteTime is null;
    return next b;
    open h for select 102, p.PolicyOwner::text, p.StorageGroup::text, e.PolicyDisposition, e.RetentionDisposition, e.StartTime
      from CUBE_CONTENT c join CUBE_RETENTION e on e.EndTime is null and (e.ItemKey = c.ContentKey
          or e.ItemKey in (select a.AnchorKey from CUBE_ATTACHMENT t join CUBE_ANCHOR a on a.AnchorID = t.AnchorID
            where t.ContentKey = c.ContentKey and t.DeleteTime is null)
          or e.ItemKey in (select t.AttachmentKey from CUBE_ATTACHMENT t where t.ContentKey = c.ContentKey and t.DeleteTime is null))
        join CUBE_POLICY p on p.PolicyID = e.PolicyID
      where c.ContentID = "IterationKey" or c.ContentKey = "ContentKey";
    return next h;
  else
    open r for select 900, 'E4729-15: CUBE content action ' || coalesce("Action", 'null') || ' was not supported.';
    return next r;
  end if;
end $$
