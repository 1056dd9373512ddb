create function CUBE_P_ConfigurationControl(
  "UserName" text default null, "Timestamp" timestamp default null, "Action" text default null,
  "Argument1" integer default null, "Argument2S" text default null, "Argument2Key" bytea default null,
  "Argument2Key20" text default null)
returns setof refcursor language plpgsql as $$
begin
end $$
