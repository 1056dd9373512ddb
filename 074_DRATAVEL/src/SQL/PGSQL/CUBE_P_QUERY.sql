create function CUBE_P_QUERY(
  "UserName" text default null, "Timestamp" timestamp default null, "AnchorKey" bytea default null,
  "ContentType" text default null, "After" timestamp default null, "Before" timestamp default null,
  "Direction" integer default null, "Fetch" integer default null)
returns setof refcursor language plpgsql as $$
begin
end $$
