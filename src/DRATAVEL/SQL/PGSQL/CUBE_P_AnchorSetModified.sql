create function CUBE_P_AnchorSetModified()
returns setof refcursor language plpgsql as $$
begin
end $$
