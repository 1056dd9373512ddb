create function CUBE_P_NodeSynchronize()
returns setof refcursor language plpgsql as $$
begin
end $$
