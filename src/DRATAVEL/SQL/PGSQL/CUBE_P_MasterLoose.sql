create function CUBE_P_MasterLoose()
returns setof refcursor language plpgsql as $$
begin
end $$
