create table DIGID_CERTIFICATE_NAME (
    ID serial primary key,
    EncodedName bytea not null unique,
    NameText text null,
    NameHashSHA1 bytea null
)
