create function CUBE_P_RetentionCollect("Timestamp" timestamp default null, "PolicyID" integer default null)
returns setof refcursor language plpgsql as $$
begin
end $$
