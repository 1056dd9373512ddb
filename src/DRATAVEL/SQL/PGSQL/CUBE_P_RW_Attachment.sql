create function CUBE_P_RW_Attachment(
  "AnchorKey" bytea default null, "AnchorKey20" text default null, "AttachmentKey" bytea default null,
  "AttachmentKey20" text default null, "ContentKey" bytea default null,
  "ContentKey20" text default null, "ContentType" text default null, "ContentIndex" text default null,
  "InsertTime" timestamp default null, "UpdateTime" timestamp default null,
  "DeleteTime" timestamp default null, "Content" bytea default null)
returns integer language plpgsql as $$
declare
  v_anchorid integer;
  v_attachmentid integer;
begin
  insert into CUBE_ANCHOR (AnchorKey, AnchorKey20, CreatedTime, ModifiedTime, RTS) values ("AnchorKey", "AnchorKey20", "InsertTime", "UpdateTime", "UpdateTime")
    on conflict (AnchorKey) do update set AnchorKey20 = excluded.AnchorKey20
    returning AnchorID into v_anchorid;
  insert into CUBE_ATTACHMENT (AttachmentKey, AttachmentKey20, AnchorID, ContentID, ContentKey, ContentLength, ContentType, ContentIndex,
      Content, UserName, InsertTime, UpdateTime, DeleteTime, RTS)
    values ("AttachmentKey", "AttachmentKey20", v_anchorid, (select ContentID from CUBE_CONTENT where ContentKey = "ContentKey"), "ContentKey",
      length("Content"), coalesce("ContentType", ''), coalesce("ContentIndex", ''), "Content", 'replicator', "InsertTime", "UpdateTime", "DeleteTime", "UpdateTime")
    on conflict (AttachmentKey) do update set Content = excluded.Content, ContentLength = excluded.ContentLength,
      UpdateTime = greatest(CUBE_ATTACHMENT.UpdateTime, excluded.UpdateTime), DeleteTime = excluded.DeleteTime, RTS = excluded.RTS
    returning AttachmentID into v_attachmentid;
  -- the attachment's ID (scalar)
  return v_attachmentid;
end $$
