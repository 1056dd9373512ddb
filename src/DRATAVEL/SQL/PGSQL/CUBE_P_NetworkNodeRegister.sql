create function CUBE_P_NetworkNodeRegister()
returns setof refcursor language plpgsql as $$
begin
end $$
