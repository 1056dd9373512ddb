create function CUBE_P_SUBSCRIBE(
  "UserName" text default null, "Timestamp" timestamp default null, "Action" text default null,
  "AnchorKey" bytea default null)
returns setof refcursor language plpgsql as $$
begin
end $$
