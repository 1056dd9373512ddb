create function CUBE_P_GroupMemberRegister(
  "UserName" text default null, "Timestamp" timestamp default null, "GroupURI" text default null,
  "Evidence" bytea default null, "MemberName" text default null, "RoleName" text default null,
  "SignerName" text default null, "NotBefore" timestamp default null,
  "NotAfter" timestamp default null)
returns setof refcursor language plpgsql as $$
declare
  r refcursor;
begin
  insert into CUBE_GROUP (GroupURI, OwnerName, CreatedTime) values ("GroupURI", "SignerName", "Timestamp") on conflict (GroupURI) do nothing;
  insert into CUBE_USER_GROUP (GroupURI, MemberName, RoleName, SignerName, Evidence, NotBefore, NotAfter, CreatedTime)
    values ("GroupURI", "MemberName", "RoleName", "SignerName", "Evidence", "NotBefore", "NotAfter", "Timestamp")
    on conflict (GroupURI, MemberName) do update set RoleName = excluded.RoleName, SignerName = excluded.SignerName,
      Evidence = excluded.Evidence, NotBefore = excluded.NotBefore, NotAfter = excluded.NotAfter;
  -- GroupMemberResult (121) by name
  open r for select 121 as "RecordType", GroupURI::text as "GroupURI", MemberName::text as "MemberName", RoleName::text as "RoleName"
    from CUBE_USER_GROUP where GroupURI = "GroupURI" and MemberName = "MemberName";
  return next r;
end $$
