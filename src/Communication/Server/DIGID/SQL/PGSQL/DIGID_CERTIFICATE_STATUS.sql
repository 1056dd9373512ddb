create table DIGID_CERTIFICATE_STATUS (
    ID serial primary key,
    IssuerNameID integer not null references DIGID_CERTIFICATE_NAME(ID),
    SerialNumber integer not null,
    Purpose text not null,
    DomainName text not null,
    UserName text null,
    KeyIdentifier bytea null,
    CertificateID integer null references DIGID_CERTIFICATE_DATA(ID),
    Status text not null,
    RevocationTime timestamp null,
    RevocationReason integer null,
    T0 timestamp not null,
    T1 timestamp not null,
    unique (IssuerNameID, SerialNumber)
)
