create function DIGID_P_DomainManifest("DomainName" text default null)
returns table("RecordType" integer, "Domain" text, "OrganizationName" text, "Repositories" text) language sql as $$
  select 1, p.DomainName, p.OrganizationName, p.RepositoryURIs from DIGID_DOMAIN_PROFILE p where p.DomainName = lower("DomainName")
$$
