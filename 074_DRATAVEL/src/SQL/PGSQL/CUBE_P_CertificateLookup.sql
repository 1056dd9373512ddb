create function CUBE_P_CertificateLookup("UserName" text default null, "KeyIdentifier" text default null)
returns setof refcursor language plpgsql as $$
begin
end $$
