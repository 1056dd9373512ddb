create function CUBE_P_MasterCapture()
returns setof refcursor language plpgsql as $$
begin
end $$
