create function CUBE_P_ContentRead("ContentKey" bytea default null)
returns setof refcursor language plpgsql as $$
begin
end $$
