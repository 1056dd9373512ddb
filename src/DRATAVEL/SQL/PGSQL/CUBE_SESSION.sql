-- An authenticated session (client certificate or token request).
create table CUBE_SESSION (
    SessionIdentifier varchar(256) primary key,
    UserName varchar(256) not null,
    KeyIdentifier varchar(256) null,
    CertificateID integer null,
    ClientIP varchar(64) null,
    CreatedTime timestamp not null,
    LastAccess timestamp not null
)
