-- A public key by its key identifier.
create table CUBE_PUBLIC_KEY (
    KeyIdentifier varchar(256) primary key,
    PublicKeyInfo bytea null,
    AlgorithmOID varchar(64) null,
    KeyBitSize integer not null default 0,
    CommonName varchar(256) null,
    CreatedTime timestamp not null
)
