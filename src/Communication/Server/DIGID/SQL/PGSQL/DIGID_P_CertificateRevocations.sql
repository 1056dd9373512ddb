create function DIGID_P_CertificateRevocations("DomainName" text default null)
returns table("RecordType" integer, "Serial" integer, "RevokedAt" timestamp) language sql as $$
  -- The revoked certificates the domain authority issued, then the end-of-data record 2.
  select * from (
    select 1, s.SerialNumber, s.RevocationTime from DIGID_CERTIFICATE_STATUS s
      where s.DomainName = lower("DomainName") and s.Purpose = 'user' and s.Status = 'revoked'
      order by s.SerialNumber) revoked
  union all
  select 2, null::integer, null::timestamp
$$
