create table DIGID_ISSUER_CRL (
    ID serial primary key,
    DomainName text null,
    SignerID integer not null references DIGID_CERTIFICATE_DATA(ID),
    CRLNumber bigint not null,
    CRLHashSHA1 bytea not null unique,
    CRLBytes bytea not null,
    T0 timestamp not null default (now() at time zone 'utc')
)
