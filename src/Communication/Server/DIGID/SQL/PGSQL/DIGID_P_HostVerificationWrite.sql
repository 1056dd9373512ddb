create function DIGID_P_HostVerificationWrite("Timestamp" timestamp default null, "NameRequested" text default null, "ClientNonce" text default null,
  "ServiceURL" text default null, "VerificationCode" text default null, "TokenID" integer default null)
returns void language sql as $$
  insert into DIGID_HOST_VERIFICATION(NameRequested, ClientNonce, ServiceURL, VerificationCode, TokenID, Disposition, T0)
    values (lower("NameRequested"), "ClientNonce", "ServiceURL", "VerificationCode", "TokenID", 0, coalesce("Timestamp", now() at time zone 'utc'))
$$
