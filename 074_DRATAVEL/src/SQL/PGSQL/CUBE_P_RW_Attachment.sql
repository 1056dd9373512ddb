create function CUBE_P_RW_Attachment(
  "AnchorKey" bytea default null, "AnchorKey20" text default null, "AttachmentKey" bytea default null,
  "AttachmentKey20" text default null, "ContentKey" bytea default null,
  "ContentKey20" text default null, "ContentType" text default null, "ContentIndex" text default null,
  "InsertTime" timestamp default null, "UpdateTime" timestamp default null,
  "DeleteTime" timestamp default null, "Content" bytea default null)
returns integer language plpgsql as $$
begin
  return 0;
end $$
