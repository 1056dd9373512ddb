create table DIGID_CERTIFICATE_DATA (
    ID serial primary key,
    CertificateHash bytea not null unique,
    CertificateData bytea not null,
    SubjectKeyIdentifier bytea null,
    SubjectNameID integer null,
    T0 timestamp not null default (now() at time zone 'utc')
)
