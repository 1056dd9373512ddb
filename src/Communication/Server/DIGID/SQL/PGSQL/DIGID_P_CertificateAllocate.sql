create function DIGID_P_CertificateAllocate("IssuerNameID" integer default null, "Purpose" text default null, "DomainName" text default null,
  "UserName" text default null, "KeyIdentifier" bytea default null, "Timestamp" timestamp default null)
returns integer language plpgsql as $$
-- Reserves the issuer's next serial number (1, 2, ...) for a certificate still to be signed.
declare t timestamp := coalesce("Timestamp", now() at time zone 'utc');
declare serial integer;
begin
  perform 1 from DIGID_CERTIFICATE_NAME n where n.ID = "IssuerNameID" for update;
  select coalesce(max(s.SerialNumber), 0) + 1 into serial from DIGID_CERTIFICATE_STATUS s where s.IssuerNameID = "IssuerNameID";
  insert into DIGID_CERTIFICATE_STATUS(IssuerNameID, SerialNumber, Purpose, DomainName, UserName, KeyIdentifier, Status, T0, T1)
    values ("IssuerNameID", serial, "Purpose", "DomainName", "UserName", "KeyIdentifier", 'allocated', t, t);
  return serial;
end $$
