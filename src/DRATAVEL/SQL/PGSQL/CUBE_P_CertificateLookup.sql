create function CUBE_P_CertificateLookup("UserName" text default null, "KeyIdentifier" text default null)
returns setof refcursor language plpgsql as $$
declare
  r refcursor;
begin
  -- by position: record type, CertificateType, encoded certificate, UserName, KeyIdentifier; the
  -- user of an untrusted name is qualified by its key, as Authenticate names it
  open r for select 110, c.CertificateType::text, k.Content, c.CommonName::text, c.KeyIdentifier::text
    from CUBE_CERTIFICATE c join CUBE_CONTENT k on k.ContentID = c.ContentID
    where c.KeyIdentifier = "KeyIdentifier" and ("UserName" is null or c.CommonName || case when c.IsTrustedName then '' else '/' || c.KeyIdentifier end = "UserName")
    order by c.CertificateID;
  return next r;
end $$
