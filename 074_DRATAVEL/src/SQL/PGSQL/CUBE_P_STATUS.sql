create function CUBE_P_STATUS("UserName" text default null, "Timestamp" timestamp default null, "SessionIdentifier" text default null)
returns setof refcursor language plpgsql as $$
declare
  repository refcursor;
  storage refcursor;
  session refcursor;
begin
  -- RepositoryStatus (104): Location, Owner (the common name of the owner's certificate)
  open repository for select 104,
    (select ValueS from CUBE_CONFIGURATION where ConfigurationKey = 'RepositoryLocation'),
    (select c.CommonName::text from CUBE_CONFIGURATION o join CUBE_CERTIFICATE c on c.CertificateID = o.ValueI
      where o.ConfigurationKey = 'RepositoryOwner');
  return next repository;
  -- StorageStatus (106), exactly one; the key stays null until the storage is installed
  open storage for select 106 as "RecordType",
    (select ValueKey from CUBE_CONFIGURATION where ConfigurationKey = 'StorageKey') as "StorageKey",
    current_database()::text as "StorageName";
  return next storage;
  -- SessionStatus (107) of the caller's session
  if "SessionIdentifier" is not null then
    open session for select 107, s.UserName::text, s.SessionIdentifier::text, coalesce(u.GeneralAccess, 0),
      coalesce(u.AssertedQuota, 0), coalesce(u.ActiveQuota, 0), coalesce(u.BSUsed, 0), coalesce(u.BSPurchased, 0)
      from CUBE_SESSION s left join CUBE_USER u on u.UserName = s.UserName
      where s.SessionIdentifier = "SessionIdentifier";
    return next session;
  end if;
end $$
