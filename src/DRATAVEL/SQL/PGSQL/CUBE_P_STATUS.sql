create function CUBE_P_STATUS("UserName" text default null, "Timestamp" timestamp default null, "SessionIdentifier" text default null)
returns setof refcursor language plpgsql as $$
declare
  repository refcursor;
  storage refcursor;
  session refcursor;
  owner refcursor;
begin
  -- RepositoryStatus (104): Location, Owner (the owner's user name, CN/key id)
  open repository for select 104,
    (select ValueS from CUBE_CONFIGURATION where ConfigurationKey = 'RepositoryLocation'),
    (select c.CommonName || '/' || c.KeyIdentifier from CUBE_CONFIGURATION o join CUBE_CERTIFICATE c on c.CertificateID = o.ValueI
      where o.ConfigurationKey = 'RepositoryOwner');
  return next repository;
  -- RepositoryCertificateStatus (111): Purpose, Certificate (the owner's encoded certificate)
  open owner for select 111, 'RepositoryOwner'::text, t.Content
    from CUBE_CONFIGURATION o join CUBE_CERTIFICATE c on c.CertificateID = o.ValueI
      join CUBE_CONTENT t on t.ContentID = c.ContentID
    where o.ConfigurationKey = 'RepositoryOwner';
  return next owner;
  -- StorageStatus (106), exactly one; the key stays null until the storage is installed
  open storage for select 106 as "RecordType",
    (select ValueKey from CUBE_CONFIGURATION where ConfigurationKey = 'StorageKey') as "StorageKey",
    current_database()::text as "StorageName";
  return next storage;
  -- SessionStatus (107) of the caller's session
  if "SessionIdentifier" is not null then
    -- GeneralAccess (AccessPrivilege): Owner for the repository's owner, else Write or Read
    -- as the user's permissions, direct or through its groups, hold them (All holds both)
    open session for select 107, s.UserName::text, s.SessionIdentifier::text, greatest(coalesce(u.GeneralAccess, 0),
        case when s.UserName = (select c.CommonName || '/' || c.KeyIdentifier from CUBE_CONFIGURATION o
            join CUBE_CERTIFICATE c on c.CertificateID = o.ValueI where o.ConfigurationKey = 'RepositoryOwner') then 3
          else coalesce((select max(case when p.PermissionLevel in (2, 10) then 2 when p.PermissionLevel = 1 then 1 else 0 end)
            from CUBE_USER_PRIVILEGE p where p.UserName = s.UserName
              or p.UserName in (select g.GroupURI from CUBE_USER_GROUP g where g.MemberName = s.UserName)), 0) end),
      coalesce(u.AssertedQuota, 0), coalesce(u.ActiveQuota, 0), coalesce(u.BSUsed, 0), coalesce(u.BSPurchased, 0)
      from CUBE_SESSION s left join CUBE_USER u on u.UserName = s.UserName
      where s.SessionIdentifier = "SessionIdentifier";
    return next session;
  end if;
end $$
