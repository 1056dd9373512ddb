create function CUBE_P_RW_AccessControl(
  "AttachmentKey" bytea default null, "UserName" text default null,
  "CreatedTime" timestamp default null, "Privilege" integer default null)
returns void language plpgsql as $$
begin
end $$
