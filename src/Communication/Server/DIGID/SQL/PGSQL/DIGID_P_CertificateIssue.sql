create function DIGID_P_CertificateIssue("Timestamp" timestamp default null, "Action" text default null, "DomainName" text default null,
  "UserName" text default null, "KeyIdentifier" bytea default null, "KeyId32" text default null, "PublicKey" bytea default null,
  "Algorithm" text default null, "KeySize" integer default null, "IssuerName" bytea default null, "IssuerNameText" text default null,
  "IssuerNameHashSHA1" bytea default null, "AccessToken" text default null, "CertificateData" bytea default null,
  "CertificateHash" bytea default null, "SubjectKeyIdentifier" bytea default null)
returns setof refcursor language plpgsql as $$
-- prepare: checks the access token and reserves the domain authority's next serial number.
-- Records: 1 the serial, the domain's repository URI list, repository options and default
-- repository URI list; 9 an access token error. The token must be an active one of service "ca"
-- granted to the requested name or to a name of the same domain.
-- capture: records the signed certificate under the serial prepare reserved; no record when done,
-- 9 when nothing was prepared for it.
declare t timestamp := coalesce("Timestamp", now() at time zone 'utc');
declare r refcursor;
declare granted text;
declare nameid integer;
declare statusid integer;
begin
  if "Action" = 'prepare' then
    select a.NameGranted into granted from DIGID_SERVICE_ACCESS_TOKEN a
      where a.AccessToken = "AccessToken" and a.ServiceName = 'ca' and a.TokenState = 0 and a.Expires > t
      order by a.ID desc limit 1;
    if granted is null then
      open r for select 9 as "RecordType", 'E4988-12: access token was not accepted for certificate issue.' as "Message";
    elsif lower(granted) <> lower("UserName")
      and lower(case when position('@' in granted) > 0 then split_part(granted, '@', 2) else substring(granted from position('.' in granted) + 1) end)
        <> lower("DomainName") then
      open r for select 9 as "RecordType", 'E4988-13: access token of ' || granted || ' does not grant a certificate in domain ' || "DomainName" || '.' as "Message";
    else
      nameid := DIGID_P_NameRegister("IssuerName", "IssuerNameText", "IssuerNameHashSHA1");
      open r for select 1 as "RecordType", DIGID_P_CertificateAllocate(nameid, 'user', lower("DomainName"), "UserName", "KeyIdentifier", t) as "Serial",
          p.RepositoryURIs as "Repositories", p.RepositoryOptions as "Options", p.DefaultRepositoryURIs as "DefaultRepositories"
        from (select 1) x left join DIGID_DOMAIN_PROFILE p on p.DomainName = lower("DomainName");
    end if;
    return next r;

  elsif "Action" = 'capture' then
    select s.ID into statusid from DIGID_CERTIFICATE_STATUS s join DIGID_CERTIFICATE_NAME n on n.ID = s.IssuerNameID
      where n.EncodedName = "IssuerName" and s.Status = 'allocated' and s.Purpose = 'user' and s.DomainName = lower("DomainName")
        and s.UserName = "UserName" and s.KeyIdentifier = "KeyIdentifier"
      order by s.ID desc limit 1;
    if statusid is null then
      open r for select 9 as "RecordType", 'E4673-11: certificate of ' || coalesce("UserName", 'null') || ' was not prepared.' as "Message";
      return next r;
    else
      update DIGID_CERTIFICATE_STATUS set Status = 'good', T1 = t,
        CertificateID = DIGID_P_CertificateRegister("CertificateHash", "CertificateData", "SubjectKeyIdentifier", null, 1)
        where ID = statusid;
    end if;

  else
    open r for select 9 as "RecordType", 'E4673-12: certificate issue action ' || coalesce('[' || "Action" || ']', 'null') || ' was not supported.' as "Message";
    return next r;
  end if;
end $$
