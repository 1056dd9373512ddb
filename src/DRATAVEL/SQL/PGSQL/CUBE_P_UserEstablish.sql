create function CUBE_P_UserEstablish()
returns setof refcursor language plpgsql as $$
begin
end $$
