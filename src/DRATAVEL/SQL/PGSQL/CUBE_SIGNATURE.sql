-- The signature of a signed attachment (AttachResult columns 8-12, SignatureReplication 304).
create table CUBE_SIGNATURE (
    SignatureID serial primary key,
    AttachmentID integer not null references CUBE_ATTACHMENT(AttachmentID),
    UserName varchar(256) null,
    KeyIdentifier varchar(256) null,
    CertificateID integer null,
    SignatureMethod integer not null,
    SignatureTime timestamp null,
    SignatureData bytea not null,
    AttachTime timestamp not null,
    RTS timestamp not null
)
