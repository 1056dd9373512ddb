create function DORLERIA_P_UserRegister("UserName" text default null)
returns setof refcursor language plpgsql as $$
declare
  r refcursor;
  v_id integer;
  v_inserted integer;
begin
  insert into DORLERIA_USER (UserName, CreatedTime) values ("UserName", localtimestamp)
    on conflict (UserName) do update set UserName = excluded.UserName
    returning UserID, (xmax = 0)::integer into v_id, v_inserted;
  -- registration: tag, ID, disposition (1 inserted)
  open r for select 1, v_id, v_inserted;
  return next r;
end $$
