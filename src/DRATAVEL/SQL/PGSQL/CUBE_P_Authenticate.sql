create function CUBE_P_Authenticate(
  "Action" text default null, "Verifier" bytea default null, "AccessToken" text default null,
  "ClientIP" text default null, "Timestamp" timestamp default null, "KeyIdentifier" text default null,
  "SessionIdentifier" text default null, "CertificateContentKey" bytea default null,
  "CertificateContent" bytea default null, "CertificateType" text default null,
  "PublicKeyInfo" bytea default null, "AlgorithmOID" text default null, "CommonName" text default null,
  "KeyBitSize" integer default null, "IsTrustedName" integer default null)
returns setof refcursor language plpgsql as $$
declare
  r refcursor;
  v_contentid integer;
  v_certificateid integer;
  -- the user of an untrusted (self-signed) name is qualified by its key, as its credential names it
  v_username text := case when coalesce("IsTrustedName", 0) = 1 then "CommonName" else "CommonName" || '/' || "KeyIdentifier" end;
begin
  if "Action" in ('request', 'certificate') then
    -- The caller's certificate, user and session; a request adds its token, usable once verified.
    if "CertificateContentKey" is not null then
      insert into CUBE_CONTENT (ContentKey, ContentKey20, ContentLength, Content, LastEvent, CreatedTime, ModifiedTime)
        values ("CertificateContentKey", null, length("CertificateContent"), "CertificateContent", 'Authenticate', "Timestamp", "Timestamp")
        on conflict (ContentKey) do update set Content = coalesce(CUBE_CONTENT.Content, excluded.Content)
        returning ContentID into v_contentid;
      if "KeyIdentifier" is not null then
        insert into CUBE_PUBLIC_KEY (KeyIdentifier, PublicKeyInfo, AlgorithmOID, KeyBitSize, CommonName, CreatedTime)
          values ("KeyIdentifier", "PublicKeyInfo", "AlgorithmOID", coalesce("KeyBitSize", 0), "CommonName", "Timestamp")
          on conflict (KeyIdentifier) do nothing;
        insert into CUBE_CERTIFICATE (ContentID, KeyIdentifier, CertificateType, CommonName, IsTrustedName, CreatedTime)
          values (v_contentid, "KeyIdentifier", "CertificateType", "CommonName", coalesce("IsTrustedName", 0) = 1, "Timestamp")
          on conflict (ContentID) do update set IsTrustedName = excluded.IsTrustedName
          returning CertificateID into v_certificateid;
      end if;
    end if;
    insert into CUBE_USER (UserName, CreatedTime, LastSeen) values (v_username, "Timestamp", "Timestamp")
      on conflict (UserName) do update set LastSeen = excluded.LastSeen;
    insert into CUBE_SESSION (SessionIdentifier, UserName, KeyIdentifier, CertificateID, ClientIP, CreatedTime, LastAccess)
      values ("SessionIdentifier", v_username, "KeyIdentifier", v_certificateid, "ClientIP", "Timestamp", "Timestamp")
      on conflict (SessionIdentifier) do update set ClientIP = excluded.ClientIP, LastAccess = excluded.LastAccess;
    if "Action" = 'request' then
      -- the client has five minutes to answer the challenge
      insert into CUBE_ACCESS_TOKEN (AccessToken, Verifier, SessionIdentifier, UserName, KeyIdentifier, ClientIP, CreatedTime, Expires)
        values ("AccessToken", "Verifier", "SessionIdentifier", v_username, "KeyIdentifier", "ClientIP", "Timestamp", "Timestamp" + interval '5 minutes');
    end if;
  elsif "Action" = 'verify' then
    -- AuthAccessTokenData (190): AccessToken, ExpiresIn (seconds); a verifier is used once.
    update CUBE_ACCESS_TOKEN set VerifiedTime = "Timestamp", Expires = "Timestamp" + interval '1 hour'
      where Verifier = "Verifier" and VerifiedTime is null and Expires > "Timestamp";
    open r for select 190, AccessToken::text, 3600 from CUBE_ACCESS_TOKEN
      where Verifier = "Verifier" and VerifiedTime = "Timestamp";
    return next r;
  elsif "Action" = 'check' then
    -- AuthAuthorizationTicket (191): UserName, SessionIdentifier, KeyIdentifier of a verified token
    update CUBE_SESSION set LastAccess = "Timestamp" where SessionIdentifier =
      (select SessionIdentifier from CUBE_ACCESS_TOKEN where AccessToken = "AccessToken");
    open r for select 191, UserName::text, SessionIdentifier::text, coalesce(KeyIdentifier, '')::text from CUBE_ACCESS_TOKEN
      where AccessToken = "AccessToken" and VerifiedTime is not null and Expires > "Timestamp";
    return next r;
  else
    open r for select 900, 'E4286-15: CUBE authentication action ' || coalesce("Action", 'null') || ' was not supported.';
    return next r;
  end if;
end $$
