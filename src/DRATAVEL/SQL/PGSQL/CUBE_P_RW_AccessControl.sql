create function CUBE_P_RW_AccessControl(
  "AttachmentKey" bytea default null, "UserName" text default null,
  "CreatedTime" timestamp default null, "Privilege" integer default null)
returns void language plpgsql as $$
begin
  insert into CUBE_ATTACHMENT_ACCESS (AttachmentID, UserName, Privilege, CreatedTime, RTS)
    select AttachmentID, "UserName", "Privilege", "CreatedTime", "CreatedTime" from CUBE_ATTACHMENT where AttachmentKey = "AttachmentKey"
    on conflict (AttachmentID, UserName) do update set Privilege = excluded.Privilege;
end $$
