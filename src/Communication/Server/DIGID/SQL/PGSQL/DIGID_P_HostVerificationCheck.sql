create function DIGID_P_HostVerificationCheck("Timestamp" timestamp default null, "NameRequested" text default null, "ClientNonce" text default null,
  "VerificationCode" text default null)
returns integer language plpgsql as $$
-- 1 when the host serves the code verify-initiate gave for this name and nonce while its token
-- lives: the verification is done and the token becomes active (state 0). 0 otherwise.
declare t timestamp := coalesce("Timestamp", now() at time zone 'utc');
declare hv integer;
declare token integer;
begin
  select h.ID, h.TokenID into hv, token from DIGID_HOST_VERIFICATION h join DIGID_SERVICE_ACCESS_TOKEN a on a.ID = h.TokenID
    where h.NameRequested = lower("NameRequested") and h.ClientNonce = "ClientNonce" and h.Disposition = 0
      and h.VerificationCode = btrim("VerificationCode", E' \t\r\n') and a.TokenState = 4989 and a.Expires > t
    order by h.ID desc limit 1;
  if hv is null then
    return 0;
  end if;
  update DIGID_HOST_VERIFICATION set Disposition = 1, T1 = t where ID = hv;
  update DIGID_SERVICE_ACCESS_TOKEN set TokenState = 0 where ID = token;
  return 1;
end $$
