create table DIGID_DOMAIN_CERTIFICATE (
    ID serial primary key,
    DomainName text not null unique,
    KeyContainerID integer not null references DIGID_KEY_CONTAINER(ID),
    CertificateID integer not null references DIGID_CERTIFICATE_DATA(ID),
    RenewRequested integer not null default 0,
    T0 timestamp not null,
    T1 timestamp not null
)
