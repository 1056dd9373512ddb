create function CUBE_P_STATUS(
  "UserName" text default null, "Timestamp" timestamp default null,
  "SessionIdentifier" text default null)
returns setof refcursor language plpgsql as $$
begin
end $$
