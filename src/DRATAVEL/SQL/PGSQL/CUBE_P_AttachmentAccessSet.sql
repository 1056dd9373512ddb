create function CUBE_P_AttachmentAccessSet(
  "UserName" text default null, "Timestamp" timestamp default null, "AttachmentKey" bytea default null,
  "Privilege" integer default null)
returns setof refcursor language plpgsql as $$
begin
  -- the user (an entry of the attachment's access list) may read the attachment
  insert into CUBE_ATTACHMENT_ACCESS (AttachmentID, UserName, Privilege, CreatedTime, RTS)
    select AttachmentID, "UserName", "Privilege", "Timestamp", "Timestamp" from CUBE_ATTACHMENT where AttachmentKey = "AttachmentKey"
    on conflict (AttachmentID, UserName) do update set Privilege = excluded.Privilege, RTS = excluded.RTS;
end $$
