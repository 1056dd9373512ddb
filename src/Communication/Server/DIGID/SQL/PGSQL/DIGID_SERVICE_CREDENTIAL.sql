create table DIGID_SERVICE_CREDENTIAL (
    ID serial primary key,
    SubjectName text not null,
    ServiceName text not null,
    CredentialKey text not null,
    CredentialData bytea null,
    T0 timestamp not null,
    T1 timestamp not null,
    unique (SubjectName, ServiceName, CredentialKey)
)
