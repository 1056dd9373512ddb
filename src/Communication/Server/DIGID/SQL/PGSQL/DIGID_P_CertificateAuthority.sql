create function DIGID_P_CertificateAuthority("Action" text default null, "Timestamp" timestamp default null, "DomainName" text default null,
  "Purpose" text default null, "KeyIdentifier" bytea default null, "ContainerData" bytea default null, "ContainerPassword" bytea default null,
  "CertificateData" bytea default null, "CertificateHash" bytea default null, "SubjectKeyIdentifier" bytea default null,
  "IssuerName" bytea default null, "IssuerNameText" text default null, "IssuerNameHashSHA1" bytea default null,
  "SubjectName" bytea default null, "SubjectNameText" text default null, "SubjectNameHashSHA1" bytea default null,
  "SerialNumber" bytea default null)
returns setof refcursor language plpgsql as $$
-- The key containers of the authority (domain "dsca", purpose "ca") and of its domain
-- authorities. Records: 1 a domain certificate (data, renewal flag), 2 a key container (domain,
-- purpose, key identifier, PFX, encrypted password; for a domain the renewal flag), 9 an error.
-- The renewal flag is 1 once domain-renew asked for a new domain certificate, until register
-- stores it.
declare t timestamp := coalesce("Timestamp", now() at time zone 'utc');
declare r refcursor;
declare nameid integer;
declare certid integer;
declare containerid integer;
declare serial bigint;
begin
  if "Action" = 'dsca-get' then
    open r for select 2 as "RecordType", k.DomainName as "Domain", k.Purpose as "KeyPurpose", k.KeyIdentifier as "KeyID",
        k.ContainerData as "Container", k.ContainerPassword as "Password"
      from DIGID_KEY_CONTAINER k where k.DomainName = 'dsca' and k.Purpose = 'ca' order by k.ID desc limit 1;
    return next r;

  elsif "Action" in ('domain-load', 'domain-query') then
    if "Action" = 'domain-load' then
      open r for select 2 as "RecordType", k.DomainName as "Domain", k.Purpose as "KeyPurpose", k.KeyIdentifier as "KeyID",
          k.ContainerData as "Container", k.ContainerPassword as "Password", d.RenewRequested as "Renew"
        from DIGID_DOMAIN_CERTIFICATE d join DIGID_KEY_CONTAINER k on k.ID = d.KeyContainerID
        where d.DomainName = lower("DomainName");
    else
      open r for select 1 as "RecordType", c.CertificateData as "Certificate", d.RenewRequested as "Renew"
        from DIGID_DOMAIN_CERTIFICATE d join DIGID_CERTIFICATE_DATA c on c.ID = d.CertificateID
        where d.DomainName = lower("DomainName");
    end if;
    return next r;

  elsif "Action" = 'domain-renew' then
    update DIGID_DOMAIN_CERTIFICATE set RenewRequested = 1, T1 = t where DomainName = lower("DomainName");

  elsif "Action" = 'allocate-serial' then
    nameid := DIGID_P_NameRegister("IssuerName", "IssuerNameText", "IssuerNameHashSHA1");
    open r for select 2 as "RecordType", DIGID_P_CertificateAllocate(nameid, 'domain-ca', lower("DomainName"), null, null, t) as "Serial";
    return next r;

  elsif "Action" in ('dsca-set', 'register') then
    if "SubjectName" is not null then
      nameid := DIGID_P_NameRegister("SubjectName", "SubjectNameText", "SubjectNameHashSHA1");
    end if;
    certid := DIGID_P_CertificateRegister("CertificateHash", "CertificateData", "SubjectKeyIdentifier", nameid);
    insert into DIGID_KEY_CONTAINER(DomainName, Purpose, KeyIdentifier, ContainerData, ContainerPassword, CertificateID, T0)
      values (lower("DomainName"), "Purpose", "KeyIdentifier", "ContainerData", "ContainerPassword", certid, t)
      returning DIGID_KEY_CONTAINER.ID into containerid;
    if "Action" = 'register' then
      -- the serial number reserved by allocate-serial under the same issuer name
      select coalesce(sum(get_byte("SerialNumber", i)::bigint << (8 * (length("SerialNumber") - 1 - i))), 0) into serial
        from generate_series(0, length("SerialNumber") - 1) i;
      update DIGID_CERTIFICATE_STATUS s set CertificateID = certid, KeyIdentifier = "KeyIdentifier", Status = 'good', T1 = t
        from DIGID_CERTIFICATE_NAME n
        where n.ID = s.IssuerNameID and n.EncodedName = "IssuerName" and s.SerialNumber = serial;
      insert into DIGID_DOMAIN_CERTIFICATE(DomainName, KeyContainerID, CertificateID, RenewRequested, T0, T1)
        values (lower("DomainName"), containerid, certid, 0, t, t)
        on conflict (DomainName) do update set KeyContainerID = excluded.KeyContainerID, CertificateID = excluded.CertificateID,
          RenewRequested = 0, T1 = excluded.T1;
      insert into DIGID_DOMAIN_PROFILE(DomainName, T0) values (lower("DomainName"), t) on conflict (DomainName) do nothing;
    end if;

  else
    open r for select 9 as "RecordType", 'E4677-12: certificate authority action ' || coalesce('[' || "Action" || ']', 'null') || ' was not supported.' as "Message";
    return next r;
  end if;
end $$
