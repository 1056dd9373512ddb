create function CUBE_P_MasterRegister()
returns setof refcursor language plpgsql as $$
begin
end $$
