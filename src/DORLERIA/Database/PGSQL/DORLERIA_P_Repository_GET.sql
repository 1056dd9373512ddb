create function DORLERIA_P_Repository_GET("ContentKey" bytea default null)
returns setof refcursor language plpgsql as $$
declare
  r refcursor;
begin
  -- status 5, the content the database holds
  open r for select 5, Content from DORLERIA_CONTENT where ContentKey = "ContentKey" and Content is not null;
  return next r;
end $$
