create function CUBE_P_MasterLoad()
returns setof refcursor language plpgsql as $$
begin
end $$
