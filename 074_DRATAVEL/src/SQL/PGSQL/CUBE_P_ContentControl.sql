create function CUBE_P_ContentControl(
  "UserName" text default null, "Timestamp" timestamp default null, "Action" text default null,
  "IterationKey" integer default null, "RowCountLimit" integer default null,
  "ContentKey" bytea default null, "URI" text default null, "Kind" integer default null)
returns setof refcursor language plpgsql as $$
begin
end $$
