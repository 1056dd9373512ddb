-- A certificate (CertificateStatus, 110); its encoded form is the content ContentID.
create table CUBE_CERTIFICATE (
    CertificateID serial primary key,
    ContentID integer not null unique references CUBE_CONTENT(ContentID),
    KeyIdentifier varchar(256) not null,
    CertificateType varchar(64) null,
    CommonName varchar(256) null,
    IsTrustedName boolean not null default false,
    CreatedTime timestamp not null
)
