create function CUBE_P_ConfigurationControl(
  "UserName" text default null, "Timestamp" timestamp default null, "Action" text default null,
  "Argument1" integer default null, "Argument2S" text default null, "Argument2Key" bytea default null,
  "Argument2Key20" text default null)
returns setof refcursor language plpgsql as $$
declare
  r refcursor;
  v_key text;
begin
  -- Replace (a new or restored storage) and SetStorageKey set the storage key; the location is a
  -- text, the owner the certificate ID of the repository's credential.
  v_key := case "Action" when 'Replace' then 'StorageKey' when 'SetStorageKey' then 'StorageKey'
    when 'RepositoryLocationSet' then 'RepositoryLocation' when 'RepositoryOwnerSet' then 'RepositoryOwner' end;
  if v_key is null then
    open r for select 900, 'E5013-21: CUBE configuration action ' || coalesce("Action", 'null') || ' was not supported.';
    return next r;
    return;
  end if;
  insert into CUBE_CONFIGURATION (ConfigurationKey, ValueS, ValueKey, ValueKey20, ValueI, UserName, ModifiedTime)
    values (v_key, "Argument2S", "Argument2Key", "Argument2Key20", "Argument1", "UserName", coalesce("Timestamp", now() at time zone 'utc'))
    on conflict (ConfigurationKey) do update set ValueS = excluded.ValueS, ValueKey = excluded.ValueKey,
      ValueKey20 = excluded.ValueKey20, ValueI = excluded.ValueI, UserName = excluded.UserName, ModifiedTime = excluded.ModifiedTime;
end $$
