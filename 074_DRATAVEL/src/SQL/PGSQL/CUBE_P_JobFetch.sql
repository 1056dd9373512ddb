create function CUBE_P_JobFetch("Timestamp" timestamp default null, "After" timestamp default null, "MaxCount" integer default null)
returns setof refcursor language plpgsql as $$
begin
end $$
