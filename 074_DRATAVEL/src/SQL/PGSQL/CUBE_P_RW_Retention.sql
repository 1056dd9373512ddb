create function CUBE_P_RW_Retention(
  "StartTime" timestamp default null, "EndTime" timestamp default null,
  "ItemKind" integer default null, "PolicyKey" bytea default null, "ItemKey" bytea default null)
returns void language plpgsql as $$
begin
end $$
