create function CUBE_P_ATTACH(
  "UserName" text default null, "Timestamp" timestamp default null, "Action" text default null,
  "AnchorKey" bytea default null, "AnchorKey20" text default null, "ContentKey" bytea default null,
  "ContentKey20" text default null, "ContentLength" bigint default null,
  "ContentType" text default null, "ContentIndex" text default null,
  "AttachmentKey" bytea default null, "AttachmentKey20" text default null,
  "SignatureMethod" integer default null, "SignerUserName" text default null,
  "SignerKeyIdentifier" text default null, "SignatureTime" timestamp default null,
  "SignatureData" bytea default null, "Expires" timestamp default null, "Content" bytea default null)
returns setof refcursor language plpgsql as $$
begin
end $$
