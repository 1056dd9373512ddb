create function CUBE_P_RR_Policy()
returns setof refcursor language plpgsql as $$
begin
end $$
