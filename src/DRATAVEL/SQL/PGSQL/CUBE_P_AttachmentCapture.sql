create function CUBE_P_AttachmentCapture()
returns setof refcursor language plpgsql as $$
begin
end $$
