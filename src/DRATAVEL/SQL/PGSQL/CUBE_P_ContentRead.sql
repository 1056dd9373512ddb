create function CUBE_P_ContentRead("ContentKey" bytea default null)
returns setof refcursor language plpgsql as $$
declare
  r refcursor;
begin
  -- by position: 2 the length, 3 the content when the database holds it inline (certificates)
  open r for select 103, ContentKey, ContentLength, Content from CUBE_CONTENT where ContentKey = "ContentKey";
  return next r;
end $$
