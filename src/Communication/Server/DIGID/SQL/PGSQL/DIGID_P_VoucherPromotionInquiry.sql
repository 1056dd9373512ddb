create function DIGID_P_VoucherPromotionInquiry("UserName" text default null, "DomainName" text default null, "CertHash" bytea default null,
  "Repository" text default null)
returns setof refcursor language plpgsql as $$
-- Record 1: the user's certificate of this hash, while it is good; record 2: the voucher code
-- promoted to the user for the repository.
declare r1 refcursor;
declare r2 refcursor;
begin
  open r1 for select 1 as "RecordType", c.CertificateData as "Certificate"
    from DIGID_CERTIFICATE_DATA c join DIGID_CERTIFICATE_STATUS s on s.CertificateID = c.ID
    where c.CertificateHash = "CertHash" and lower(s.UserName) = lower("UserName") and s.Status = 'good';
  return next r1;
  open r2 for select 2 as "RecordType", v.VoucherCode as "Code" from DIGID_PROMOTION_VOUCHER v
    where lower(v.UserName) = lower("UserName") and v.DomainName = lower("DomainName") and v.Repository = "Repository";
  return next r2;
end $$
