create function CUBE_P_PolicyRegister()
returns setof refcursor language plpgsql as $$
begin
end $$
