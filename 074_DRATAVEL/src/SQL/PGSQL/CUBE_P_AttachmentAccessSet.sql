create function CUBE_P_AttachmentAccessSet(
  "UserName" text default null, "Timestamp" timestamp default null, "AttachmentKey" bytea default null,
  "Privilege" integer default null)
returns setof refcursor language plpgsql as $$
begin
end $$
