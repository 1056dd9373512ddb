create function CUBE_P_SUBSCRIBE(
  "UserName" text default null, "Timestamp" timestamp default null, "Action" text default null,
  "AnchorKey" bytea default null)
returns setof refcursor language plpgsql as $$
declare
  r refcursor;
begin
  if "Action" = 'add' then
    insert into CUBE_NOTIFICATION (AnchorKey, UserName, CreatedTime) values ("AnchorKey", "UserName", "Timestamp")
      on conflict (AnchorKey, UserName) do nothing;
  elsif "Action" = 'remove' then
    delete from CUBE_NOTIFICATION where AnchorKey = "AnchorKey" and UserName = "UserName";
  else
    open r for select 900, 'E4552-21: CUBE_P_SUBSCRIBE action ' || coalesce("Action", 'null') || ' was not supported.';
    return next r;
    return;
  end if;
  -- SubscriptionStatus (112) by name: the user's subscription of the anchor, none once removed
  open r for select 112 as "RecordType", AnchorKey as "AnchorKey", UserName::text as "UserName"
    from CUBE_NOTIFICATION where AnchorKey = "AnchorKey" and UserName = "UserName";
  return next r;
end $$
