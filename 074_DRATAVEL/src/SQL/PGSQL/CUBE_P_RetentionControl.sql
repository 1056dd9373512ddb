create function CUBE_P_RetentionControl(
  "UserName" text default null, "Timestamp" timestamp default null, "Action" text default null,
  "ItemKey" bytea default null, "PolicyKey" bytea default null, "PolicyOwner" text default null,
  "StorageGroup" text default null, "ItemKind" integer default null, "AnchorKey" bytea default null)
returns setof refcursor language plpgsql as $$
begin
end $$
