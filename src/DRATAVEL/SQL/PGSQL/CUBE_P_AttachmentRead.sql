create function CUBE_P_AttachmentRead()
returns setof refcursor language plpgsql as $$
begin
end $$
