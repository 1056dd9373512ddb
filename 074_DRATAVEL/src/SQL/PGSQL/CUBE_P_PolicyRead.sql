create function CUBE_P_PolicyRead("UserName" text default null)
returns setof refcursor language plpgsql as $$
begin
end $$
