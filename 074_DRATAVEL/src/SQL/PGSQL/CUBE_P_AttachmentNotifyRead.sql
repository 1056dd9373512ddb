create function CUBE_P_AttachmentNotifyRead(
  "UserName" text default null, "Timestamp" timestamp default null, "Action" text default null,
  "AttachmentKey" bytea default null)
returns setof refcursor language plpgsql as $$
begin
end $$
