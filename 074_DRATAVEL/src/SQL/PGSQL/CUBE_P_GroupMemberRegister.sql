create function CUBE_P_GroupMemberRegister(
  "UserName" text default null, "Timestamp" timestamp default null, "GroupURI" text default null,
  "Evidence" bytea default null, "MemberName" text default null, "RoleName" text default null,
  "SignerName" text default null, "NotBefore" timestamp default null,
  "NotAfter" timestamp default null)
returns setof refcursor language plpgsql as $$
begin
end $$
