create function DORLERIA_P_Repository_PUT("ContentKey" bytea default null, "Content" bytea default null)
returns setof refcursor language plpgsql as $$
declare
  r refcursor;
begin
  insert into DORLERIA_CONTENT (ContentKey, ContentLength, Content, CreatedTime) values ("ContentKey", length("Content"), "Content", localtimestamp)
    on conflict (ContentKey) do update set Content = excluded.Content, ContentLength = excluded.ContentLength;
  -- status 5 (written), the content key
  open r for select 5, "ContentKey";
  return next r;
end $$
