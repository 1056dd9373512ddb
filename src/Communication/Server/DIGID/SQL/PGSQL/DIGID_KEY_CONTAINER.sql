create table DIGID_KEY_CONTAINER (
    ID serial primary key,
    DomainName text not null,
    Purpose text not null,
    KeyIdentifier bytea not null,
    ContainerData bytea not null,
    ContainerPassword bytea not null,
    CertificateID integer null references DIGID_CERTIFICATE_DATA(ID),
    T0 timestamp not null
)
